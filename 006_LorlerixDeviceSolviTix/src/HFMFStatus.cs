namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// HFMF status values as reported by HFMF receiver in CRMSS message
    /// </summary>
    public enum HFMFStatus
    {
        /// <summary>Operational Mode</summary>
        Operational = 0x00,

        /// <summary>Undefined</summary>
        Undefined = 0x01,

        /// <summary>NO INFORMATION</summary>
        NoInformation = 0x02,

        /// <summary>DO NOT USE. OFFLINE</summary>
        DoNotUse = 0x03,
    }
}
