/*
 * Turns a watchdog's link state and update age into an OK flag and a status text, re-checked on a
 * repeating timer from Init and whenever the watchdog raises StatusChanged. Check raises
 * IsOKChanged or StatusChanged only when its result differs from the stored value, and
 * UpdateWatchStatus does the same for the watchdog's own status text through WatchStatusChanged.
 * Setting WatchDog moves the subscription to the new watchdog and checks at once; Stop takes Check
 * off the timer.
 */
using System;
using IXMETRA;

namespace Lorlerix.API
{
    /// <summary>
    /// Checks a watchdog on a timer. It is OK while the watchdog's link is up (Direct or
    /// Connected) and its last update is no older than TimeOut. Status describes the check;
    /// WatchStatus is the text of the watchdog's own status code.
    /// </summary>
    public class WatchDogMonitor
    {
        IWatchDog watchDog;
        Timer timer;
        bool isOK;
        /// <summary>
        /// No Check result equals this text, so the first Check always raises StatusChanged; isOK
        /// starts false, so IsOKChanged fires first only if that check finds OK.
        /// </summary>
        string status = "Not started";
        string watchStatus = string.Empty;

        public WatchDogMonitor()
        {
            TimeOut = TimeSpan.FromSeconds(30);
        }

        public event EventHandler IsOKChanged;
        public event EventHandler StatusChanged;
        public event EventHandler WatchStatusChanged;

        public TimeSpan TimeOut { get; set; }
        public bool IsOK { get { return isOK; } }
        public string Status { get { return status; } }
        public string WatchStatus { get { return watchStatus; } }

        public IWatchDog WatchDog
        {
            get { return watchDog; }
            set
            {
                // Returning early on the same instance avoids a second subscription to its
                // StatusChanged.
                if (watchDog == value)
                    return;
                if (watchDog != null)
                    watchDog.StatusChanged -= HandleWatchDogStatusChanged;
                watchDog = value;
                if (watchDog != null)
                    watchDog.StatusChanged += HandleWatchDogStatusChanged;
                UpdateWatchStatus();
                Check(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stop runs first so a second Init leaves no Check repeating on the previous timer;
        /// intervalMS is cut to whole milliseconds, so 250.9 becomes 250.
        /// </summary>
        public void Init(Timer timer, double intervalMS)
        {
            Stop();
            this.timer = timer;
            timer.AddRepeat((int)intervalMS, Check);
            Check(this, EventArgs.Empty);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Remove(Check);
            timer = null;
        }

        void Check(object sender, EventArgs args)
        {
            string newStatus;
            bool ok = false;
            // The tests go in order: no watchdog, link down, link failed, then update age; only a
            // link that is up reaches the age test.
            if (watchDog == null)
                newStatus = "No watchdog";
            else if (watchDog.Link == WatchDogLink.NotConnected)
                newStatus = "Not connected";
            else if (watchDog.Link == WatchDogLink.LinkFailed)
                newStatus = "Link failed";
            else
            {
                TimeSpan age = watchDog.TimeSinceUpdate;
                // Example: TimeOut 30s and age 42.6s give "No update for 43s"; an age of
                // TimeSpan.MaxValue gives "No update".
                if (age > TimeOut)
                    newStatus = age == TimeSpan.MaxValue ? "No update" : string.Format("No update for {0:0}s", age.TotalSeconds);
                else
                {
                    newStatus = "OK";
                    ok = true;
                }
            }

            // Comparing with the stored values keeps repeated checks with the same result from
            // raising events.
            if (ok != isOK)
            {
                isOK = ok;
                Fire(IsOKChanged);
            }
            if (newStatus != status)
            {
                status = newStatus;
                Fire(StatusChanged);
            }
        }

        void HandleWatchDogStatusChanged(object sender, EventArgs args)
        {
            UpdateWatchStatus();
            Check(this, EventArgs.Empty);
        }

        void UpdateWatchStatus()
        {
            string text = string.Empty;
            if (watchDog != null)
            {
                string[] codes = watchDog.StatusCodes;
                int code = watchDog.Status;
                // When StatusCodes is null or the code falls outside it, the number itself is
                // shown, so code 7 with five names gives "7".
                text = (codes != null && code >= 0 && code < codes.Length) ? codes[code] : code.ToString();
            }
            if (text != watchStatus)
            {
                watchStatus = text;
                Fire(WatchStatusChanged);
            }
        }

        void Fire(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
