namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Descriptions of Remote message types applicable to a UHF data link
    /// </summary>
    public enum RemoteUHFDataLinkMessageType
    {
        /// <summary>The sender is asking to get all available info</summary>
        InitRequest = 0,
        /// <summary>Reply carrying all available info</summary>
        InitData = 1,
        /// <summary>Keeps the link alive</summary>
        StayAlive = 2,
        /// <summary>Protocol update</summary>
        ProtocolUpdate = 3,
        /// <summary>Protocol has changed</summary>
        ProtocolChanged = 4,
        /// <summary>Squelch update</summary>
        SquelchUpdate = 5,
        /// <summary>Squelch has changed</summary>
        SquelchChanged = 6,
        /// <summary>Modulation update</summary>
        ModulationUpdate = 7,
        /// <summary>Modulation has changed</summary>
        ModulationChanged = 8,
        /// <summary>Error correction update</summary>
        ErrorCorrectionUpdate = 9,
        /// <summary>Error correction has changed</summary>
        ErrorCorrectionChanged = 10,
        /// <summary>Channel spacing has changed</summary>
        ChannelSpacingChanged = 11,
        /// <summary>Link name update</summary>
        LinkNameUpdate = 12,
        /// <summary>Link name has changed</summary>
        LinkNameChanged = 13,
    }
}
