/*
 * Keeps the GPS and Glonass satellite lists current from NMEA GSV and GSA messages. AddGSV inserts
 * or updates satellites with elevation and azimuth, and it removes those a message no longer
 * reports. AddGSA marks which satellites are in use. Both methods first pass the message mode to a
 * shared GSAGSVSync, whose counters show when sentences of one system were skipped; the affected
 * list or its in-use flags are then cleared. Glonass entries are stored by slot, which is the
 * message number minus 64. Copy and Reset rebuild the lists, and callers read them through two
 * IArray wrappers built once in the constructor.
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
    public class Constellation : IConstellation
    {
        /// <summary>
        /// Owned lists that every update method searches by Ident and edits in place.
        /// </summary>
        ArrayList<StandardSVInfo> gps;
        ArrayList<StandardSVInfo> glonass;

        /// <summary>
        /// Wrappers returned by the GPS and Glonass properties; they are built over the two lists
        /// in the constructor, and Reset and Copy do not rebuild them.
        /// </summary>
        InterfaceArray<ISVInfo, StandardSVInfo> iGPS;
        InterfaceArray<ISVInfo, StandardSVInfo> iGlonass;

        /// <summary>
        /// Counts GSA and GSV messages per constellation so AddGSA and AddGSV can tell when one
        /// constellation's sentences went missing.
        /// </summary>
        GSAGSVSync gsaGSVSync;

        ISystemStatus status;

        public Constellation(ISystemStatus status)
        {
            this.status = status;
            gps = new ArrayList<StandardSVInfo>();
            iGPS = new InterfaceArray<ISVInfo, StandardSVInfo>(gps);

            glonass = new ArrayList<StandardSVInfo>();
            iGlonass = new InterfaceArray<ISVInfo, StandardSVInfo>(glonass);

            gsaGSVSync = new GSAGSVSync();
        }

        /// <summary>
        /// Clears both lists, then refills them with new StandardSVInfo objects built from the
        /// source's entries, so this instance does not hold the source's entries themselves.
        /// </summary>
        public void Copy(IConstellation constellation)
        {
            Reset();

            foreach (ISVInfo sv in constellation.GPS)
            {
                gps.Add(new StandardSVInfo(sv));
            }

            foreach (ISVInfo sv in constellation.Glonass)
            {
                glonass.Add(new StandardSVInfo(sv));
            }
        }

        public void Reset()
        {
            gps.Clear();
            glonass.Clear();
        }

        public void AddGSV(GSVMessage gsv)
        {
            ArrayList<int> gpsIdents = new ArrayList<int>();
            ArrayList<int> gloIdents = new ArrayList<int>();

            // The mode is counted before the checks below so this message takes part in the gap
            // test. If Glonass GSVs lead GPS ones by two or more, the GPS list is cleared; the
            // reverse clears Glonass, but only when GPS was not already cleared.
            gsaGSVSync.AddGSV(gsv.Mode);

            if (gsaGSVSync.GSVMissingGPS)
            {
                gps.Clear();
            }
            else if (gsaGSVSync.GSVMissingGlo)
            {
                glonass.Clear();
            }

            int nmr = gsv.NmrSV;
            for(int i = 0; i < nmr; i++)
            {
                GSVMessage.SV sv = gsv[i];

                // A satellite reported without a position is neither updated nor added to the
                // ident lists, so a stored satellite reported this way is removed by the pruning
                // below.
                if(sv.HasPosition)
                {
                    
                    Degree elev = sv.Elevation.AsDegree;
                    Heading azi = sv.Azimuth.AsHeading;

                    // Glonass is stored as slot 1 upward, as in AddGSA (e.g. 65 becomes 1).
                    if (sv.IsGlonass)
                    {
                        gloIdents.Add(sv.PRN - 64);
                        UpdateGlonass(sv.PRN - 64, elev, azi);
                    }
                    else if(sv.IsGPS)
                    {
                        gpsIdents.Add(sv.PRN);
                        UpdateGPS(sv.PRN, elev, azi);
                    }
                }
            }

            //remove any GPS SV that no longer appear
            if(gsv.Mode == ConstellationMode.GPS || gsv.Mode == ConstellationMode.GPSGlo)
            {
                // Only a message covering GPS prunes the GPS list. Walking from the end keeps
                // RemoveAt from shifting entries not yet visited; for example, stored idents 3, 7
                // and 12 with a message listing 3 and 12 removes only 7.
                int count = gps.Count;
                for (int i = count - 1; i > -1; i--)
                {
                    int ident = gps[i].Ident;
                    if (!gpsIdents.Contains(ident))
                    {
                        gps.List.RemoveAt(i);
                    }
                }
            }
            // A Glo or GPSGlo message prunes Glonass the same way. An Empty message instead clears
            // by talker: GL empties Glonass, GP empties GPS and GN empties both, while any other
            // talker changes nothing.
            if(gsv.Mode == ConstellationMode.Glo || gsv.Mode == ConstellationMode.GPSGlo)
            {
                //remove any Glo SV that no longer appear
                int count = glonass.Count;
                for (int i = count - 1; i > -1; i--)
                {
                    int ident = glonass[i].Ident;
                    if (!gloIdents.Contains(ident))
                    {
                        glonass.List.RemoveAt(i);
                    }
                }
            }
            else if(gsv.Mode == ConstellationMode.Empty && gsv.Talker == "GL")
            {
                glonass.Clear();
            }
            else if (gsv.Mode == ConstellationMode.Empty && gsv.Talker == "GP")
            {
                gps.Clear();
            }
            else if(gsv.Mode == ConstellationMode.Empty && gsv.Talker == "GN")
            {
                gps.Clear();
                glonass.Clear();
            }

        }

        public void AddGSA(GSAMessage gsa)
        {
            // The mode is counted first so the gap tests include this message. A gap calls
            // StatsUpdate(false) on every stored satellite of that system but leaves the entries
            // and their positions in the list.
            gsaGSVSync.AddGSA(gsa.Mode);
            
            //these tests tell about problems with the sequencing of the GSA messages.
            if(gsaGSVSync.GSAMissingGPS)
            { ResetGPSPresent(); }

            if (gsaGSVSync.GSAMissingGlo)
            { ResetGlonassPresent(); }

            // Once the GSV counters add up to two or more, both restart. The GSA counters restart
            // as well when a GSA gap was just seen, so the same gap is not reported again on the
            // next GSA.
            if(gsaGSVSync.GSVReceived)
            {
                gsaGSVSync.ResetGSVReceived();

                if (gsaGSVSync.GSAMissingGPS || gsaGSVSync.GSAMissingGlo)
                {
                    gsaGSVSync.ResetGSAReceived();
                }
            }

            // A GPS-only or Glonass-only GSA first clears that system's flags so that only
            // satellites listed here end up marked. A GPSGlo GSA clears nothing and only sets
            // flags.
            if (gsa.Mode == ConstellationMode.GPS)
            { ResetGPSPresent(); }

            if (gsa.Mode == ConstellationMode.Glo)
            { ResetGlonassPresent(); }

            foreach (int sv in gsa.SVs)
            {
                // Numbers above 64 are Glonass (70 becomes slot 6), numbers below 33 are GPS, and
                // 33 to 64 are ignored. A satellite not yet known is added without a position.
                if (sv > 64)
                {
                    SetGlonassPresent(sv - 64, true);
                }
                else if (sv < 33)
                {
                    SetGPSPresent(sv, true);
                }
            }
        }


        void ResetGPSPresent()
        {
            // Each ident comes from the list being walked, so SetGPSPresent always finds an entry
            // and never adds to the list during the loop; ResetGlonassPresent works the same way.
            foreach (StandardSVInfo sv in gps)
            {
                SetGPSPresent(sv.Ident, false);
            }
        }

        void ResetGlonassPresent()
        {
            foreach (StandardSVInfo sv in glonass)
            {
                SetGlonassPresent(sv.Ident, false);
            }
        }
        
        /// <summary>
        /// Passes the flag to StatsUpdate on the first entry with this ident, or appends a new
        /// entry holding only the ident and flag. SetGlonassPresent does the same for Glonass.
        /// </summary>
        void SetGPSPresent(int ident, bool present)
        {
            StandardSVInfo sat = gps.FirstOrDefault(s => s.Ident == ident);
            
            if(sat == null)
            {
                sat = new StandardSVInfo(ident, present);
                gps.Add(sat);
            }
            else
            {
                sat.StatsUpdate(present);
            }
        }

        /// <summary>
        /// Gives the first entry with this ident a new elevation and azimuth, or appends a new
        /// entry with them. UpdateGlonass mirrors this for the Glonass list.
        /// </summary>
        void UpdateGPS(int ident, Degree elev, Heading azi)
        {
            StandardSVInfo sat = gps.FirstOrDefault(s => s.Ident == ident);

            if (sat == null)
            {
                sat = new StandardSVInfo(ident, elev, azi);
                gps.Add(sat);
            }
            else
            {
                sat.GSVUpdate(elev, azi);
            }
        }

        void SetGlonassPresent(int ident, bool present)
        {
            StandardSVInfo sat = glonass.FirstOrDefault(s => s.Ident == ident);
            
            if(sat == null)
            {
                sat = new StandardSVInfo(ident, present);
                glonass.Add(sat);
            }
            else
            {
                sat.StatsUpdate(present);
            }
        }

        void UpdateGlonass(int ident, Degree elev, Heading azi)
        {
            StandardSVInfo sat = glonass.FirstOrDefault(s => s.Ident == ident);

            if (sat == null)
            {
                sat = new StandardSVInfo(ident, elev, azi);
                glonass.Add(sat);
            }
            else
            {
                sat.GSVUpdate(elev, azi);
            }
        }

        public IArray<ISVInfo> GPS
        {
            get { return iGPS; }
        }

        public IArray<ISVInfo> Glonass
        {
            get { return iGlonass; }
        }

        /// <summary>
        /// Counts stored GPS entries whose Mode is Used; an empty list gives 0.
        /// </summary>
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
                return glonass.Where(s => s.Mode == SVStatusMode.Used).Count();
            }
        }
    }
}
