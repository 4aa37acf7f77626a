/*
 * Wraps one RTCM stream merge driver built on a timer passed in by the caller, and keeps the
 * settings and a service-mode flag next to it; every constructor and Init call ends in the
 * four-argument Init.
 */
using IXMETRA.GNSS;
using IXMETRA.IO;
using System.Net.Sockets;
using IXMETRA;

namespace Lorlerix.RTCMMerge
{
    public class RTCMMerge
    {
        // RTCM streams
        private RtcmStreamMergeDriver rtcmStream = null;

        private bool isService;
        private Settings settings;
        TimerThread connectionThread;


        public RTCMMerge(Settings _settings, bool _isService, Timer timer)
        {
            Init(_settings, _isService, timer);
        }

        public void OnClose()
        {
        }

        public void Init(Settings settings, bool _isService, Timer timer)
        {
            Init(settings, _isService, timer, true);
        }

        /// <summary>
        /// Each call replaces the stored settings and builds a new driver, handing it the timer
        /// given here.
        /// </summary>
        public void Init(Settings _settings, bool _isService, Timer timer, bool autoStartLogger)
        {
            settings = _settings;
            isService = _isService;
            rtcmStream = new RtcmStreamMergeDriver(timer);
        }

        public void OnTick()
        {
        }
    }
}
