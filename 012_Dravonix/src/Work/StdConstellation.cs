/*
 * Holds GPS and Glonass satellite entries that the caller fills directly rather than parsing NMEA
 * messages. The Add overloads append either a StandardSVInfo built from position, use flag or
 * both, or an existing ISVInfo, and none of them checks for a repeated ident. Copy and the copying
 * constructor take over another constellation's entries, and IsTheSameAs compares two
 * constellations entry by entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IXMETRA.Coord;
using IXMETRA;
using IXMETRA.IO.NMEA;
using IXMETRA.IO;
using System.Collections;

namespace Dravonix.Work
{
    public class StdConstellation : IConstellation
    {
        private ArrayList<ISVInfo> gps;
        private ArrayList<ISVInfo> glo;

        public StdConstellation()
        {
            gps = new ArrayList<ISVInfo>();
            glo = new ArrayList<ISVInfo>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so both lists exist before Copy fills them.
        /// </summary>
        public StdConstellation(IConstellation toCopy)
            : this()
        {
            Copy(toCopy);
        }

        /// <summary>
        /// Adds the source's entries themselves rather than new StandardSVInfo objects, unlike
        /// Constellation.Copy.
        /// </summary>
        public void Copy(IConstellation toCopy)
        {
            this.gps.Clear();
            this.glo.Clear();
            this.gps.List.AddRange(toCopy.GPS);
            this.glo.List.AddRange(toCopy.Glonass);
        }

        public void AddGPS(int ident, Degree elev, Heading azi, bool isUsed)
        {
            gps.Add(new StandardSVInfo(ident, elev, azi, isUsed));
        }

        public void AddGPS(int ident, Degree elev, Heading azi)
        {
            gps.Add(new StandardSVInfo(ident, elev, azi));
        }
        
        public void AddGPS(int ident, bool isUsed)
        {
            gps.Add(new StandardSVInfo(ident, isUsed));
        }

        public void AddGlo(int ident, Degree elev, Heading azi, bool isUsed)
        {
            glo.Add(new StandardSVInfo(ident, elev, azi, isUsed));
        }

        public void AddGlo(int ident, Degree elev, Heading azi)
        {
            glo.Add(new StandardSVInfo(ident, elev, azi));
        }

        public void AddGlo(int ident, bool isUsed)
        {
            glo.Add(new StandardSVInfo(ident, isUsed));
        }

        public void AddGPS(ISVInfo sv)
        {
            gps.Add(sv);
        }

        public void AddGlo(ISVInfo sv)
        {
            glo.Add(sv);
        }

        public void Clear()
        {
            gps.Clear();
            glo.Clear();
        }

        public IXMETRA.IArray<ISVInfo> GPS
        {
            get { return gps; }
        }

        public IXMETRA.IArray<ISVInfo> Glonass
        {
            get { return glo; }
        }

        public int NmrGPSUsed
        {
            get
            {
                return gps.Where(s => s.Mode == SVStatusMode.Used).Count();
            }
        }

        public int NmrGlonassUsed
        {
            get
            {
                return glo.Where(s => s.Mode == SVStatusMode.Used).Count();
            }
        }

        /// <summary>
        /// Order matters. The counts must match, then entries are compared pairwise by index with
        /// StandardSVInfo.AreEqual, so the same satellites in a different order give false. A null
        /// argument gives false.
        /// </summary>
        public bool IsTheSameAs(IConstellation constellation)
        {
            if (constellation == null)
            { return false; }

            int gpsCount = this.gps.Count;
            int gloCount = this.glo.Count;

            if (gpsCount != constellation.GPS.Count)
            { return false; }

            if (gloCount != constellation.Glonass.Count)
            { return false; }


            for (int i = 0; i < gpsCount; i++)
            {
                if (!StandardSVInfo.AreEqual(this.gps[i], constellation.GPS[i]))
                { return false; }
            }

            for (int i = 0; i < gloCount; i++)
            {
                if (!StandardSVInfo.AreEqual(this.glo[i], constellation.Glonass[i]))
                { return false; }
            }

            return true;
        }
    }
}
