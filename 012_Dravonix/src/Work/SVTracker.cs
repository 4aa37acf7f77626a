/*
 * Records snapshots of a satellite constellation over time, so that satellite info can be looked
 * up as it stood before a given moment. Update decides whether to store a new epoch. When it does,
 * it refreshes the latest-epoch marker and appends a fresh copy to the history, then drops epochs
 * older than ten minutes relative to the supplied time. GetSVInfo reads only that history, so at
 * least one Update with an earlier time must come first.
 */
using System;
using System.Linq;
using IXMETRA;

namespace Dravonix.Work
{
    public class SVTracker
    {
        /// <summary>
        /// An epoch made with the parameterless constructor stays invalid until its Time is set.
        /// The other constructor makes a valid epoch at once.
        /// </summary>
        private class ConstellationEpoch
        {
            private bool isValid;
            private DateTime time;
            private StdConstellation constellation;

            public ConstellationEpoch()
            {
                constellation = new StdConstellation();
            }

            public ConstellationEpoch(IConstellation constel, DateTime now)
            {
                constellation = new StdConstellation(constel);
                time = now;
                isValid = true;
            }
        
            public bool IsValid { get { return isValid; } }
            public DateTime Time { get { return time; } set 
            {
                time = value; 
                isValid = true;
            } }
            /// <summary>
            /// The setter calls Copy on the held StdConstellation instead of replacing the
            /// reference.
            /// </summary>
            public IConstellation Constellation { get { return constellation; } set { constellation.Copy(value); } }

            public bool IsConstelTheSameAs(IConstellation constel)
            {
                return constellation.IsTheSameAs(constel);
            }
        }

        private ArrayList<ConstellationEpoch> constellationHistory;
        private ConstellationEpoch latestConstel;
        private TimeSpan maxAge;
        private TimeSpan minGap;
        private TimeSpan maxGap;
        private DateTime now;

        public SVTracker()
        {
            constellationHistory = new ArrayList<ConstellationEpoch>();
            latestConstel = new ConstellationEpoch();
            // History retention is ten minutes. A changed constellation is stored at most every
            // two seconds, and an unchanged one is stored again after twenty seconds.
            maxAge = TimeSpan.FromMinutes(10);
            minGap = TimeSpan.FromSeconds(2);
            maxGap = TimeSpan.FromSeconds(20);
        }

        public void Update(IConstellation constel, DateTime now)
        {
            var update = false;

            // Example with the last store at t=0: a changed constellation at t=1.5 s is skipped
            // and one at t=2.5 s is stored; an unchanged one is stored at t=21 s. The first call
            // always stores, because latestConstel starts invalid.
            if (!latestConstel.IsValid)
                update = true;
            else if (!latestConstel.IsConstelTheSameAs(constel) && now - latestConstel.Time > minGap)
                update = true;
            else if (now - latestConstel.Time > maxGap)
                update = true;

            if (update)
            {
                // latestConstel keeps its own object, which gets overwritten, while the history
                // gets a new epoch, so earlier entries are not altered.
                latestConstel.Constellation = constel;
                latestConstel.Time = now;
                constellationHistory.Add(new ConstellationEpoch(constel, now));
            }

            // now must be set before RemoveOld, which measures age against it.
            this.now = now;
            RemoveOld();
        }

        public ISVInfo GetSVInfo(int ident, ConstellationType type, DateTime time)
        {
            // The comparison is strict, so an epoch stored exactly at time is excluded. If no
            // retained epoch qualifies, First throws InvalidOperationException.
            var h = constellationHistory.Where(c => c.Time < time);
            var sorted = h.OrderByDescending(t => t.Time);
            // Sorting descending means First picks the newest qualifying epoch within the retained
            // history.
            var epoch = sorted.First();

            ISVInfo svInfo = null;

            // Any other type value leaves null, and FirstOrDefault gives null when no satellite
            // has that ident.
            switch (type)
            {
                case ConstellationType.GPS:
                    svInfo = epoch.Constellation.GPS.FirstOrDefault(s => s.Ident == ident);
                    break;
                case ConstellationType.Glonass:
                    svInfo = epoch.Constellation.Glonass.FirstOrDefault(s => s.Ident == ident);
                    break;
            }

            return svInfo;
        }

        private void RemoveOld()
        {
            var nmr = constellationHistory.Count;

            // Iterating backwards keeps the RemoveAt calls from skipping entries.
            for (var i = nmr - 1; i > - 1; i--)
            {
                var ce = constellationHistory[i];
                if (now - ce.Time > maxAge) constellationHistory.List.RemoveAt(i);
            }
        }
    }
}
