/*
 * Lists the message kinds of a remote control configuration exchange: initialisation and
 * keep-alive messages, then one change message per device setting. Values are implicit from zero,
 * so reordering renumbers every later member.
 */
namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Remote control configuration message types
    /// </summary>
    public enum ControlMessageType
    {
        //Initialisation messages
        InitRequest,
        StayAlive,
        InitData,
        //Update settings messages
        DOPMaskChange,
        PvtElevMaskChange,
        TrackingElevMaskChange,
        PSRElevMaskChange,
        PPPElevMaskChange,
        SNRMaskChange,
        AccessCodeChange,
        NMEAPrecisionChange,
        PPPDQIChange,
        PPPTypeChange,
        PVTModeChange,
        SBASModeChange,
        NMEAMsgChange,
        HeadingOffsetChange,
        COM4BaudRateChange,
    }
}
