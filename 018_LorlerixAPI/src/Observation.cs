/*
 * Keeps a receiver's latest observation and announces each change synchronously on the caller's
 * thread. Measurements and satellite usage lists meet in UpdateStatus, which rebuilds Status from
 * the newest measurement set and flags the satellites named in the latest usage report. Either
 * kind of update therefore raises StatusChanged. Position and measurement updates replace the held
 * objects, while almanac and ephemeris updates fill the held objects in place.
 */
using System;
using System.Collections.Generic;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// What a receiver has observed: the latest position, measurements, almanac, ephemerides,
    /// receiver time and the satellites in view. A driver feeds it through the Update methods;
    /// each raises the matching change event.
    /// </summary>
    public class Observation : IObservation
    {
        /// <summary>
        /// The same object lives for the whole life of the Observation. UpdateStatus clears and
        /// refills it rather than replacing it.
        /// </summary>
        private Constellation status = new Constellation();
        private IGNSSMeasSet meas = new GNSSMeasSet();
        private Position position = new Position();
        private Almanac almanac = new Almanac();
        private GPSEphemeris gpsEphemeris = new GPSEphemeris();
        private GlonassEphemeris glonassEphemeris = new GlonassEphemeris();
        /// <summary>
        /// Stays null until the first TimeSynchUpdate.
        /// </summary>
        private IGPSTimer gpsTimer;
        /// <summary>
        /// These hold the last usage report. They stay in force across later measurement updates
        /// until UpdateSVUsage replaces them.
        /// </summary>
        private List<int> gpsUsed = new List<int>();
        private List<int> glonassUsed = new List<int>();

        public event EventHandler StatusChanged;
        public event GNSSMeasSetHandler MeasChanged;
        public event PositionHandler PositionReceived;
        public event EventHandler AlmanacChanged;
        public event EventHandler GPSEphemerisChanged;
        public event EventHandler GlonassEphemerisChanged;

        public IConstellation Status { get { return status; } }
        public IGNSSMeasSet Meas { get { return meas; } }
        public IPosition Position { get { return position; } }
        public IAlmanac Almanac { get { return almanac; } }
        public IGPSEphemeris GPSEphemeris { get { return gpsEphemeris; } }
        public IGlonassEphemeris GlonassEphemeris { get { return glonassEphemeris; } }
        public IGPSTimer GPSTimer { get { return gpsTimer; } }

        /// <summary>
        /// The position becomes a copy of the given one, with its features, and is announced.
        /// </summary>
        public void UpdatePosition(IPosition update)
        {
            // The held object is replaced, not overwritten. A listener that kept the previous
            // Position therefore still sees the previous fix.
            position = new Position(update);
            PositionHandler handler = PositionReceived;
            if (handler != null)
                handler(position);
        }

        public void UpdateMeas(GPSMeasSet gps, GlonassMeasSet glonass)
        {
            // A fresh set is built on every call, so a set handed out earlier by Meas or
            // MeasChanged is never changed afterwards.
            GNSSMeasSet set = new GNSSMeasSet();
            set.GPSSet = gps;
            set.GlonassSet = glonass;
            SetMeas(set);
        }

        public void UpdateMeas(GPSMeasSet gps, GlonassMeasSet glonass, GalileoMeasSet galileo,
            BeidouMeasSet beidou, QZSSMeasSet qzss)
        {
            GNSSMeasSet set = new GNSSMeasSet();
            set.GPSSet = gps;
            set.GlonassSet = glonass;
            set.GalileoSet = galileo;
            set.BeidouSet = beidou;
            set.QZSSSet = qzss;
            SetMeas(set);
        }

        private void SetMeas(IGNSSMeasSet set)
        {
            meas = set;
            // Status is rebuilt before MeasChanged fires. Listeners therefore see StatusChanged
            // first, and a Status that already matches the new measurements.
            UpdateStatus();
            GNSSMeasSetHandler handler = MeasChanged;
            if (handler != null)
                handler(meas);
        }

        /// <summary>
        /// The satellites the fix used, GPS by PRN and GLONASS by slot; they are flagged in
        /// Status.
        /// </summary>
        public void UpdateSVUsage(List<int> gpsPRNs, List<int> glonassSlots)
        {
            // The lists are copied, so later changes to the caller's lists do not alter the flags.
            // For example, with gpsPRNs {5, 12} and measured PRNs 5 and 7, PRN 5 is flagged used,
            // PRN 7 keeps its own flags, and 12 has no effect until it is measured.
            gpsUsed = new List<int>(gpsPRNs);
            glonassUsed = new List<int>(glonassSlots);
            UpdateStatus();
        }

        /// <summary>
        /// Status lists the satellites of the latest measurements, each flagged used when the last
        /// usage report named it.
        /// </summary>
        private void UpdateStatus()
        {
            // Status is cleared first, so a satellite missing from the latest measurements drops
            // out of Status.
            status.SetToDefault();
            if (meas.GPS != null && meas.GPS.SV != null)
            {
                for (int i = 0; i < meas.GPS.SV.NmrSV; i++)
                {
                    IGPSMeasSV sv = meas.GPS.SV.GetSV(i);
                    SVInfoFlags flags = sv.Flags;
                    if (gpsUsed.Contains(sv.PRN.Value))
                        flags |= SVInfoFlags.UsedInPositionFix;
                    status.AddSV(sv.PRN, sv.Elev, sv.Azi, sv.SNR, flags);
                }
            }
            if (meas.Glonass != null && meas.Glonass.SV != null)
            {
                for (int i = 0; i < meas.Glonass.SV.NmrSV; i++)
                {
                    IGlonassMeasSV sv = meas.Glonass.SV.GetSV(i);
                    SVInfoFlags flags = sv.Flags;
                    if (glonassUsed.Contains(sv.Slot.Value))
                        flags |= SVInfoFlags.UsedInPositionFix;
                    status.AddSV(sv.Slot, sv.Elev, sv.Azi, sv.SNR, flags);
                }
            }
            // Fires on every rebuild, even when the satellites and flags come out unchanged.
            Fire(StatusChanged);
        }

        public void UpdateAlmanac(IAlmanacGPSSV sv)
        {
            // Fires only when UpdateSV reports a change. The ionosphere and UTC updates below fire
            // on every call.
            if (almanac.UpdateSV(sv))
                OnAlmanacChanged();
        }

        public void UpdateAlmanac(IAlmanacGlonassSV sv)
        {
            if (almanac.UpdateGlonassSV(sv))
                OnAlmanacChanged();
        }

        public void UpdateAlmanac(GPSIono iono)
        {
            almanac.UpdateIono(iono);
            OnAlmanacChanged();
        }

        public void UpdateAlmanac(UTC utc)
        {
            almanac.UpdateUTC(utc);
            OnAlmanacChanged();
        }

        /// <summary>
        /// Announces the almanac, e.g. after it was read in from a file.
        /// </summary>
        public void OnAlmanacChanged()
        {
            Fire(AlmanacChanged);
        }

        public void UpdateEphemeris(IGPSEphemeride ephemeride)
        {
            // The change event fires on every call, whatever Update did with the ephemeride.
            gpsEphemeris.Update(ephemeride);
            OnGPSEphemerisChanged();
        }

        public void UpdateGlonassEphemeris(IGlonassEphemeride ephemeride)
        {
            glonassEphemeris.Update(ephemeride);
            OnGlonassEphemerisChanged();
        }

        /// <summary>
        /// Lets code in this assembly announce an ephemeris it changed in place without going
        /// through UpdateEphemeris.
        /// </summary>
        internal void OnGPSEphemerisChanged()
        {
            Fire(GPSEphemerisChanged);
        }

        internal void OnGlonassEphemerisChanged()
        {
            Fire(GlonassEphemerisChanged);
        }

        public void TimeSynchUpdate(TimeSynchInfo info)
        {
            // The info is stored as it is and no event is raised.
            gpsTimer = info;
        }

        private void Fire(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
