using System;
using System.Diagnostics;
using Lorlerix.LD6.StateMachine;

namespace Lorlerix.LD6
{
    /// <summary>
    /// Starts the UI timer on this thread, then runs the unit's state machine from its first
    /// state; StartAppState runs the WPF application on this same thread.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Trace.Listeners.Add(new TracePublisher(9404));
            IXMETRA.Timer.InitWPFUITimer(50.0);
            IXMETRA.Timer.StartUI();
            StateMachine.LD6.Instance.Execute(StartAppState.Instance);
        }
    }
}
