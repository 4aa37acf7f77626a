/*
 * Runs an Oem6Driver as a Windows service on its own timer thread, with a second timer thread set
 * as the shared device comms thread. Start-up work is queued as OnInit for the timer thread's next
 * cycle, where settings are built, event logging is routed through a proxy and the driver is
 * created. Pause and continue only toggle a flag, and the resume step also runs on the timer
 * thread.
 */
using System;
using System.Media;
using System.ServiceProcess;

using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.Device.VeltaVel;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Oem6
{
    public class TheService : ServiceBase
    {
        public static string TheServiceName = "Lorlerix VeltaVel Service";
        public static string TheServiceDesc = "Manages Lorlerix VeltaVel Service";

        public TheService()
        {
            ServiceName = TheServiceName;
            CanPauseAndContinue = true;
            // Starts paused; OnStart clears the flag.
            isPaused = true;
            CanStop = true;
        }

        protected override void OnStart(string[] args)
        {
            isPaused = false;

            thread = new TimerThread("ServiceTimer", 0xCA, 100);
            thread.TheTimer.FireNextCycle(OnInit);
            thread.Start();

            IXMETRA.IO.Device.AsyncActionThread = new TimerThread("Comms thread", 0xCB, 100);
            IXMETRA.IO.Device.AsyncActionThread.Start();
        }


        protected override void OnStop()
        {
            // Both threads are told to stop before either is joined, so they shut down side by
            // side rather than one after the other.
            thread.Stop();
            IXMETRA.IO.Device.AsyncActionThread.Stop();
            thread.Join();
            IXMETRA.IO.Device.AsyncActionThread.Join();

            thread = null;
            driver = null;
            IXMETRA.IO.Device.AsyncActionThread = null;

            isPaused = true;
        }


        protected override void OnPause()
        {
            isPaused = true;
        }


        protected override void OnContinue()
        {
            // The flag is cleared by OnReload on the timer thread rather than here.
            thread.TheTimer.FireNextCycle(OnReload);
        }


        /// <summary>
        /// Every custom command, whatever its number, runs a pause followed by a continue.
        /// </summary>
        protected override void OnCustomCommand(int cmd)
        {
            OnPause();
            OnContinue();
        }


        private void OnInit(object sender, EventArgs args)
        {
            SystemSounds.Beep.Play();

            Settings settings = LiveSettings.Construct<Settings>(new LegacySettings());

            EventReport.TheApp = settings.LogSource;

            eventLogProxy = new EventLoggerProxy(false);
            eventLogProxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.Mask_Info | EventLoggerProxy.AcceptedTypeMask.Mask_Comms;
            eventLogProxy.Buffer.HistoryLimit = 0;
            eventLogProxy.SetToDefault(settings.EventLogHost, settings.EventLogPort);
            EventLogger.InitialiseAsProxy(eventLogProxy);

            // Set before the driver is constructed from these settings.
            settings.OutputLorlerixPositionService = true;

            driver = new Oem6Driver(thread.TheTimer, settings);

            Timer.Current.AddCycle(OnTick);
        }


        private void OnTick(object sender, EventArgs args)
        {
            if (isPaused)
            {
                return;
            }
        }


        private void OnReload(object sender, EventArgs args)
        {
            isPaused = false;
        }


        private bool isPaused;
        private TimerThread thread;
        private Oem6Driver driver;
        private EventLoggerProxy eventLogProxy;
    }
}
