/*
 * Windows service host that runs LBR1 on its own timer thread. OnStart launches that thread and a
 * separate communications thread for IXMETRA.IO devices. It schedules initialisation as the
 * timer's first job, so LBR1 and its cycle are created on the service timer. Pause and continue
 * only toggle isPaused, and continue is applied through the timer thread. OnStop shuts both
 * threads down and drops the LBR1 instance.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Media;
using Lorlerix.API.Device;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;

namespace Lorlerix.Demod
{
    /// <summary>
    /// The service runs the demodulator in a separate threaded context.
    /// </summary>
    public class TheService : ServiceBase
    {
        public static string TheServiceName = @"Lorlerix LBR1 Service";
        public static string TheServiceDesc = @"Manages Lorlerix LBR1 Service";
        
        private bool isPaused;
        private IXMETRA.TimerThread thread;
        private LBR1 lbr;
        private EventLoggerProxy eventLogProxy;

        public TheService()
        {
            this.ServiceName = TheServiceName;
            this.CanPauseAndContinue = true;
            // Starts paused until OnStart clears the flag.
            isPaused = true;
        }

        protected override void OnStart(string[] args)
        {
            isPaused = false;
            thread = new IXMETRA.TimerThread("ServiceTimer", 203, 100.0);
            // Initialisation runs on the timer thread rather than here, so IXMETRA.Timer.Current
            // inside LBR1's constructor is this thread's timer.
            thread.TheTimer.FireNextCycle(OnInit);
            thread.Start();

            IXMETRA.IO.Device.AsyncActionThread = new IXMETRA.TimerThread("Comms thread", 204, 100.0);
            IXMETRA.IO.Device.AsyncActionThread.Start();
        }

        protected override void OnStop()
        {
            // Both threads are signalled to stop before either is joined, so neither join waits on
            // a thread that has not yet been told to stop.
            thread.Stop();
            IXMETRA.IO.Device.AsyncActionThread.Stop();

            thread.Join();
            IXMETRA.IO.Device.AsyncActionThread.Join();

            
            thread = null;
            lbr = null;
            IXMETRA.IO.Device.AsyncActionThread = null;

            isPaused = true;
        }

        protected override void OnPause()
        {
            isPaused = true;
        }

        protected override void OnContinue()
        {
            // Resuming is queued onto the timer thread, where OnReload clears isPaused.
            thread.TheTimer.FireNextCycle(OnReload);
        }

        protected override void OnCustomCommand(int cmd)
        {
            // Every custom command number is handled the same way, as a pause followed by a
            // continue.
            OnPause();
            OnContinue();
        }

        private void OnInit(object sender, EventArgs args)
        {
            SystemSounds.Beep.Play();

            eventLogProxy = new EventLoggerProxy(false);
            eventLogProxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.Alarms | EventLoggerProxy.AcceptedTypeMask.Events;
            eventLogProxy.Buffer.HistoryLimit = 0;
            eventLogProxy.SetToDefault(Settings.App.EventLogHost, Settings.App.EventLogPort);

            // The proxy is installed before LBR1 is built, because LBR1 reads
            // EventLogger.TheEventLog while it initialises its components.
            EventLogger.InitialiseAsProxy(eventLogProxy);

            lbr = new LBR1();

            // IXMETRA.Timer.Current is the service timer here, since OnInit runs on that thread.
            IXMETRA.Timer.Current.AddCycle(OnTick);
        }

        private void OnTick(object sender, EventArgs args)
        {
            if (!isPaused)
            {
            }
        }

        private void OnReload(object sender, EventArgs args)
        {
            isPaused = false;
        }

        
    }
}
