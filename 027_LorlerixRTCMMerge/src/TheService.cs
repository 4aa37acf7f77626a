/*
 * Hosts the RTCM merge as a Windows service. OnStart starts a service timer thread and the shared
 * comms thread in Device.AsyncActionThread, then queues OnInit, which creates the RTCMMerge object
 * on the timer. Pause sets a flag, while continue and custom commands queue OnReload. OnStop
 * closes the merge object before it stops both threads.
 */
using System;
using System.ServiceProcess;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.RTCMMerge
{
    public class TheService : ServiceBase
    {
        public static string TheServiceName = "Lorlerix RTCM Switch Service";
        public static string TheServiceDesc = "Manages Lorlerix RTCM Switch Service";

        bool isPaused;
        TimerThread thread;
        private RTCMMerge rtcmMerge;
        private Settings settings;
        /// <summary>
        /// basic constructor
        /// </summary>
        /// <param name="_settings"></param>
        public TheService(Settings _settings)
        {
            // These flags tell the service control manager to send pause, continue and stop
            // requests to the overrides below.
            ServiceName = TheServiceName;
            CanPauseAndContinue = true;
            isPaused = false;
            CanStop = true;
            settings = _settings;
        }


        protected override void OnStart(string[] args)
        {
            isPaused = false;
            thread = new TimerThread("ServiceTimer", 202, 100);
            // OnInit is queued before Start so it runs from the timer rather than on the service
            // control thread, and rtcmMerge stays null until it has run.
            thread.TheTimer.FireNextCycle(new EventHandler(OnInit));
            thread.Start();
            IXMETRA.IO.Device.AsyncActionThread = new TimerThread("Comms thread", 203, 100);
            IXMETRA.IO.Device.AsyncActionThread.Start();
        }

        protected override void OnStop()
        {
            rtcmMerge.OnClose();
            thread.Stop();
            // Each Stop is followed by Join, so the comms thread is stopped only after Join
            // returns for the service timer.
            thread.Join();
            IXMETRA.IO.Device.AsyncActionThread.Stop();
            IXMETRA.IO.Device.AsyncActionThread.Join();
            thread = null;
            rtcmMerge = null;
            IXMETRA.IO.Device.AsyncActionThread = null;
        }

        protected override void OnPause()
        {
            isPaused = true;
        }

        protected override void OnContinue()
        {
            thread.TheTimer.FireNextCycle(new EventHandler(OnReload));
        }

        protected override void OnCustomCommand(int cmd)
        {
            OnPause();
            OnContinue();
        }

        void OnInit(Object sender, EventArgs args)
        {
            rtcmMerge = new RTCMMerge(settings, true, thread.TheTimer);
        }

        void OnTick(Object sender, EventArgs args)
        {
            if(!isPaused)
            {
            }
        }

        void OnReload(Object sender, EventArgs args)
        {
        }
    }
}
