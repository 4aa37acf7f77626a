/*
 * Runs the SBX4 driver as a Windows service on its own timer thread. OnStart creates that thread
 * and a second comms thread for asynchronous device actions. The driver and the event-log proxy
 * are built later, on the timer thread, through a queued callback rather than in OnStart. OnStop
 * stops both threads, waits for them and clears the references. Pause only writes trace output;
 * continue and custom commands also queue a reload callback, which itself only traces.
 */
using System;
using System.Diagnostics;
using System.Media;
using System.Windows.Forms;
using System.ServiceProcess;
using Lorlerix.API.Logging;

namespace Lorlerix.SBX4
{
    public class TheService : ServiceBase
    {
        private IXMETRA.TimerThread thread;
        private SBX4Driver sbx4;
        private EventLoggerProxy eventLogProxy;

        public TheService()
        {
            // ServiceBase requires this to match the name the service was installed under.
            this.ServiceName = TheService.TheServiceName;
            // Enable pause and continue operations
            this.CanPauseAndContinue = true;
        }
        
        
        protected override void OnStart(string[] args)
        {
            thread = new IXMETRA.TimerThread("ServiceTimer", 203, 100);
            // OnInit is queued on this thread's timer before Start, so setup runs through that
            // timer rather than on the service-control thread.
            thread.TheTimer.FireNextCycle(OnInit);
            thread.Start();

            // Static property shared by all devices; set here and cleared in OnStop.
            IXMETRA.IO.Device.AsyncActionThread = new IXMETRA.TimerThread("Comms thread", 204, 100);
            IXMETRA.IO.Device.AsyncActionThread.Start();
        }

        protected override void OnStop()
        {
            System.Diagnostics.Trace.WriteLine("STOPPED");

            thread.Stop();
            IXMETRA.IO.Device.AsyncActionThread.Stop();

            // Both threads are told to stop before either is joined, so they wind down together
            // rather than one after the other.
            thread.Join();
            IXMETRA.IO.Device.AsyncActionThread.Join();

            thread = null;
            sbx4 = null;
            IXMETRA.IO.Device.AsyncActionThread = null;
        }

        protected override void OnPause()
        {
            System.Diagnostics.Trace.WriteLine("SBX4 SERVICE: PAUSED");
        }

        protected override void OnContinue()
        {
            System.Diagnostics.Trace.WriteLine("SBX4 SERVICE: CONTINUE");

            thread.TheTimer.FireNextCycle(OnReload);
        }

        protected override void OnCustomCommand(int cmd)
        {
            System.Diagnostics.Trace.WriteLine("SBX4 SERVICE: CUSTOM COMMAND");
            // Any custom command number is handled as a pause followed by a continue, which queues
            // OnReload.
            OnPause();
            OnContinue();
        }

        private void OnInit(Object sender, EventArgs args)
        {
            SystemSounds.Beep.Play();

            System.Diagnostics.Trace.WriteLine(string.Format("SBX4 SERVICE: Connecting to host: {0}:{1}, serving on {2}", Settings.App.HostName, Settings.App.ControlPort, Settings.App.RemotePort));

            Settings.App.Mode = RunMode.Direct;
            
            eventLogProxy = new EventLoggerProxy(false);
            eventLogProxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.CommsStatus
                    | EventLoggerProxy.AcceptedTypeMask.ConfigurationChange;
            eventLogProxy.Buffer.HistoryLimit = 0;
            eventLogProxy.SetToDefault(Settings.App.EventLogHost, Settings.App.EventLogPort);
            EventLogger.InitialiseAsProxy(eventLogProxy);

            // Created after EventLogger.InitialiseAsProxy, so the proxy is installed before the
            // driver exists.
            sbx4 = new SBX4Driver(IXMETRA.Timer.Current);
        }

        private void OnReload(Object sender, EventArgs args)
        {
            System.Diagnostics.Trace.WriteLine("SBX4 SERVICE: RELOAD");
        }

        public static string TheServiceName = "Lorlerix SBX4 Service";
        public static string TheServiceDesc = "Manages Lorlerix SBX4 Service";
    }
}
