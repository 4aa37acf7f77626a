namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Settings for the RTCM Client connection</summary>
    public interface IRTCMSettings
    {
        #region Accessor Properties
        /// <summary>The configured host for the RTCM Client connection</summary>
        string RTCMHost { get; }
        /// <summary>The configured host port for the RTCM Client connection</summary>
        int RTCMPort { get; }
        /// <summary>Gets whether the RTCM messages received by the client are to be logged</summary>
        bool RTCMLogging { get; }
        #endregion
    }
}
