using System;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools
{
    /// <summary>
    /// Reports one commissioning step: the command's message and whether it succeeded.
    /// </summary>
    public delegate void CommissioningProgressHandler(ICommissioningMonitor commissioner, IMessage message, bool successful);

    /// <summary>
    /// Watches a commissioning run: its start, each step and its end, with the step counts of
    /// the latest script.
    /// </summary>
    public interface ICommissioningMonitor
    {
        event EventHandler CommissioningStarting;
        event EventHandler CommissioningComplete;
        event CommissioningProgressHandler ScriptProgress;

        int OriginalCommandCount { get; }
        int ExecutedCommandCount { get; }
    }

    /// <summary>
    /// Runs a commissioning script file on a device; a run still going after KillThreshold is
    /// stopped.
    /// </summary>
    public interface ICommissioner
    {
        event EventHandler CommissioningStarting;
        event EventHandler CommissioningComplete;
        event CommissioningProgressHandler ScriptProgress;

        TimeSpan KillThreshold { get; set; }
        int OriginalCommandCount { get; }
        int ExecutedCommandCount { get; }

        void RunScript(string filePath);
        void StopScript();
    }
}
