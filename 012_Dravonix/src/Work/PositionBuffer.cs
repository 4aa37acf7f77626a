/*
 * Keeps a time-ordered trail of positions, each with an antenna offset and heading. Add stores the
 * new entry and then drops any entry older than maxAge, measured from the time passed to Add.
 * Lookups find the newest entry at or before a given time. The Grid overload turns that entry into
 * flat-earth grid coordinates around the position at utcNow, then shifts it by the stored antenna
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXMETRA.Coord;
using IXMETRA;

namespace Dravonix.Work
{
    public class PositionBuffer : IPositionBuffer
    {
        private class PositionItem : IPositionBufferItem
        {
            /// <summary>
            /// Stores clones of the position and offset rather than the caller's instances. A null
            /// position or offset leaves that property null.
            /// </summary>
            public
            PositionItem(Geog position, DateTime utc, Offset antOffset, Heading heading)
            {
                if (position != null)
                {
                    Geog = position.Clone();
                }

                if (!object.ReferenceEquals(antOffset, null))
                {
                    AntOffset = antOffset.Clone();
                }

                Heading = heading;
                UTC = utc;
            }

            public DateTime UTC
            {
                get;
                set;
            }

            public Geog Geog
            {
                get;
                set;
            }

            public Offset AntOffset
            {
                get;
                set;
            }

            public Heading Heading
            {
                get;
                set;
            }
        }

        private ArrayList<PositionItem> positions;
        private IUserConfig config;
        /// <summary>
        /// Derived from config in UpdateConfig, so config changes take effect only after
        /// UpdateConfig is called again.
        /// </summary>
        private TimeSpan maxAge;
        private FlatEarth flatEarth;

        public PositionBuffer(IUserConfig cfg)
        {
            positions = new ArrayList<PositionItem>();
            flatEarth = new FlatEarth();

            config = cfg;
            UpdateConfig();
        }

        public void
        UpdateConfig()
        {
            double updates = config.BubbleTrailInterval;
            double length = config.BubbleTrailLength;

            // An interval of 2 and a length of 10 give 2 × 11 = 22 seconds. The extra 1 keeps one
            // more interval than the trail length.
            maxAge = TimeSpan.FromSeconds(updates * (length + 1));
        }

        public void
        Add(Geog position, DateTime utcNow)
        {
            // Uses a default-constructed Offset and a north heading when the caller has neither.
            Add(position, utcNow, new Offset(), Heading.North);
        }

        public void
        Add(Geog position, DateTime utcNow, Offset antOffset, Heading heading)
        {
            positions.Add(new PositionItem(position, utcNow, antOffset, heading));

            RemoveOld(utcNow);
        }

        private void
        RemoveOld(DateTime utc)
        {
            // Age is measured from the given time, not the wall clock. Entries stamped after that
            // time have a negative age and are kept.
            positions.List.RemoveAll(p => (utc - p.UTC) > maxAge);
        }

        /// <summary>
        /// Indexes in insertion order, so 0 is the oldest entry that is still kept.
        /// </summary>
        public
        IPositionBufferItem this[int i]
        {
            get
            {
                return positions[i];
            }
        }

        public
        IPositionBufferItem Current
        {
            get
            {
                if (positions.Count <= 0)
                {
                    return null;
                }

                return positions.Last;
            }
        }

        public
        int Count
        {
            get
            {
                return positions.Count;
            }
        }

        /// <summary>
        /// A linear scan that returns null when every entry is later than utc. If two entries share
        /// a timestamp, the one added first wins, because the comparison is strict.
        /// </summary>
        public
        IPositionBufferItem
        GetPosition(DateTime utc)
        {
            PositionItem latest = null;

            for (int idx = 0; idx < positions.Count; idx++)
            {
                PositionItem pos = positions[idx];

                if (pos.UTC <= utc)
                {
                    if (latest == null)
                    {
                        latest = pos;
                        continue;
                    }

                    if (latest.UTC < pos.UTC)
                    {
                        latest = pos;
                    }
                }
            }

            if (latest == null)
            {
                return null;
            }

            return latest;
        }

        public
        Grid GetPosition(DateTime utc, DateTime utcNow)
        {
            var position = GetPosition(utc);
            if (position == null)
            {
                return null;
            }

            // The origin changes only when an entry exists at utcNow. Otherwise flatEarth keeps
            // whatever origin an earlier call set.
            var current = GetPosition(utcNow);
            if (current != null)
            {
                flatEarth.SetOrigin(current.Geog);
            }

            if (position.Geog == null)
            {
                return null;
            }

            Grid g = new Grid();
            if (flatEarth.GeogToGrid(position.Geog, g))
            {
                g = g.ApplyOffset(position.AntOffset, position.Heading);
                return g;
            }

            // Also reached when the flat-earth conversion reports failure.
            return null;
        }
    }
}
