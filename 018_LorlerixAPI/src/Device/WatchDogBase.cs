using System;
using IXMETRA;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// The watchdog a driver feeds: each SetStatus is one heartbeat. A direct watchdog lives in
    /// the same process as its reader; otherwise the link stays NotConnected.
    /// </summary>
    public class WatchDogBase : IWatchDog
    {
        string[] statusCodes = new string[0];
        ushort status;
        double lastUpdateMS = double.NaN;
        WatchDogLink link;

        public WatchDogBase(bool direct)
        {
            link = direct ? WatchDogLink.Direct : WatchDogLink.NotConnected;
        }

        public event EventHandler LinkChanged;
        public event EventHandler StatusChanged;
        public event EventHandler StatusUpdated;

        public WatchDogLink Link { get { return link; } }
        public string[] StatusCodes { get { return statusCodes; } }
        public ushort Status { get { return status; } }

        /// <summary>
        /// Time since the last SetStatus; MaxValue before the first one.
        /// </summary>
        public TimeSpan TimeSinceUpdate
        {
            get
            {
                if (double.IsNaN(lastUpdateMS))
                    return TimeSpan.MaxValue;
                return TimeSpan.FromMilliseconds(Timer.AgeMS - lastUpdateMS);
            }
        }

        public void SetStatusCodes(string[] codes)
        {
            statusCodes = codes ?? new string[0];
        }

        public void SetStatus(ushort newStatus)
        {
            bool changed = newStatus != status || double.IsNaN(lastUpdateMS);
            status = newStatus;
            lastUpdateMS = Timer.AgeMS;
            if (changed) Fire(StatusChanged);
            Fire(StatusUpdated);
        }

        protected void SetLink(WatchDogLink newLink)
        {
            if (newLink == link)
                return;
            link = newLink;
            Fire(LinkChanged);
        }

        void Fire(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
