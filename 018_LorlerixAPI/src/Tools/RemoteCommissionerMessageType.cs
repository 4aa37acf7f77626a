/*
 * Message kinds for remote commissioning: initialisation and keep-alive, threshold updates,
 * starting and stopping scripts, and commissioning progress notices.
 */
namespace Lorlerix.API.Tools
{
    /// <summary>
    /// Remote commissioning message types
    /// </summary>
    public enum RemoteCommissionerMessageType
    {
        InitRequest,
        InitData,
        StayAlive,
        KillThresholdUpdate,
        RunScript,
        StopScript,
        CommissioningStarting,
        CommissioningComplete,
        ScriptProgress
    }
}
