/*
 * Holds the latest receiver state built from incoming NMEA messages and L-band status. Each
 * SetFrom method takes one message type, updates only the fields that message carries, and returns
 * false when the message lacks data it needs, though it may still have updated other fields. GGA
 * supplies position, solution mode, latency and time, and ZDA takes over driving TimeManager once
 * it has been seen. GST supplies the horizontal error. GSV and GSA feed the shared Constellation
 * object, and GSA also gives the DOPs. VTG feeds a ten-message VTGBuffer whose means become COG
 * and SOG. The arrival-state fields are left alone by every SetFrom method.
 */
using System;
using System.Linq;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using IXMETRA.IO.RTCM;
using IXMETRA.Sharp;
using Dravonix.LBandDecoder;

namespace Dravonix.Work
{
    /// <summary>
    /// The current status of a streaming interface.
    /// </summary>
    public class StandardSystemStatus : ISystemStatus
    {
        /// <summary>
        /// Arrival flags for each message source; besides Reset and Copy, only the property setters
        /// change them.
        /// </summary>
        private ArrivalState ggaArrival;
        private ArrivalState zdaArrival;
        private ArrivalState gstArrival;
        private ArrivalState gsvArrival;
        private ArrivalState gsaArrival;
        private ArrivalState vtgArrival;
        private ArrivalState headingArrival;
        private ArrivalState type59Arrival;
        private ArrivalState lbandArrival;
        private double lbandSignalStrength;
        /// <summary>
        /// Once true, GGA times stop updating TimeManager, so ZDA alone drives the clock until
        /// Reset clears the flag.
        /// </summary>
        private bool hasZDATime;
        private DateTime zdaTime;
        private PositionMode positionMode;
        private LorlerixMode lorlerixMode;
        private SLatitude latitude;
        private SLongitude longitude;
        private double ellipsoidalHeight;
        private double geoidalHeight;
        private Constellation constellation;
        private double horizontalError;
        private double latency;
        private double hdop;
        private double pdop;
        private Heading headingHDT;
        private Heading headingTHS;
        private bool hasCOG;
        private bool hasSOG;
        private double cog;
        private double sog;
        /// <summary>
        /// Created once with a ten-message window and reused; Reset and Copy empty it rather than
        /// replacing it.
        /// </summary>
        private VTGBuffer vtgBuffer;
        private TrackerStatus lbandTrackerStatus;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public StandardSystemStatus()
        {
            constellation = new Constellation(this);
            vtgBuffer = new VTGBuffer(10);
            // Runs after the buffer is created because Reset calls vtgBuffer.Reset, which would
            // otherwise throw a NullReferenceException.
            Reset();
        }

        /// <summary>
        /// Reset all values to Zero or NotReceived where applicable.
        /// </summary>
        public void Reset()
        {
            // All
            ggaArrival = ArrivalState.NotReceived;
            zdaArrival = ArrivalState.NotReceived;
            gstArrival = ArrivalState.NotReceived;
            gsvArrival = ArrivalState.NotReceived;
            gsaArrival = ArrivalState.NotReceived;
            vtgArrival = ArrivalState.NotReceived;
            headingArrival = ArrivalState.NotReceived;
            type59Arrival = ArrivalState.NotReceived;
            lbandArrival = ArrivalState.NotReceived;
            lbandSignalStrength = 0.0;
            hasZDATime = false;
            zdaTime = DateTime.MinValue;
            latitude = SLatitude.Zero;
            longitude = SLongitude.Zero;
            ellipsoidalHeight = 0.0;
            geoidalHeight = 0.0;
            positionMode = PositionMode.Unknown;
            lorlerixMode = LorlerixMode.NOTSET;
            horizontalError = 0.0;
            latency = 0.0;
            hdop = 0.0;
            pdop = 0.0;
            sog = 0.0;
            cog = 0.0;
            vtgBuffer.Reset();
        }

        /// <summary>
        /// Overwrite all values from another ISystemStatus object.
        /// </summary>
        public void Copy(ISystemStatus status)
        {
            // The local VTG history is emptied rather than copied, so COG and SOG keep the
            // source's values until the next VTG arrives; averaging then restarts from that single
            // message.
            vtgBuffer.Reset();
            ggaArrival = status.GGA;
            zdaArrival = status.ZDA;
            gstArrival = status.GST;
            gsvArrival = status.GSV;
            gsaArrival = status.GSA;
            vtgArrival = status.VTG;
            headingArrival = status.HeadingArrival;
            type59Arrival = status.Type59;
            lbandArrival = status.LBandStatus;
            lbandSignalStrength = status.LBandSignalStrength;
            zdaTime = status.ZDATime;
            latitude = status.Latitude;
            longitude = status.Longitude;
            ellipsoidalHeight = status.EllipsoidalHeight;
            geoidalHeight = status.GeoidalHeight;
            positionMode = status.PositionMode;
            lorlerixMode = status.LorlerixMode;
            // Copied into the existing object, so references already returned by the Constellation
            // property keep seeing current data.
            constellation.Copy(status.Constellation);
            horizontalError = status.HorizontalError;
            latency = status.Latency;
            hdop = status.HDOP;
            pdop = status.PDOP;
            headingHDT = status.HeadingHDT;
            headingTHS = status.HeadingTHS;
            cog = status.COG;
            sog = status.SOG;
            lbandTrackerStatus = status.LBandTrackerStatus;
        }

        /// <summary>
        /// Returns false when position or geoid is missing, but solution mode, latency and time are
        /// still updated from whatever the message does carry.
        /// </summary>
        public bool SetFromGGA(GGAMessage gga)
        {
            bool result = true;

            if (gga.HasPosition && gga.HasGeoid)
            {
                latitude = new SLatitude(gga.TheLatitude.AsAngle);
                longitude = new SLongitude(gga.TheLongitude.AsAngle);
                // Ellipsoidal height is the reported height plus the geoid value, so 50.0 and 20.0
                // give 70.0; the reported height itself is kept as the geoidal height.
                ellipsoidalHeight = gga.TheHeight + gga.Geoid;
                geoidalHeight = gga.TheHeight;
            }
            else result = false;

            if (gga.HasQuality)
            {
                // The quality number is cast directly to PositionMode, so the enum's numeric
                // values stand for the GGA quality codes.
                positionMode = (PositionMode)gga.Quality;
            }
            else
            {
                positionMode = PositionMode.NoSolution;
            }

            // No solution overrides any reference ID; otherwise a reference ID, when present,
            // chooses the mode and replaces the quality-derived positionMode.
            if (positionMode == PositionMode.NoSolution)
            {
                lorlerixMode = LorlerixMode.Unknown;
            }
            else if (gga.HasRefID)
            {
                switch (gga.RefID)
                {
                    // RefID 81 maps to Apex and 82 or 281 to ApexG2, both as Precise.
                    case 81:
                        lorlerixMode = LorlerixMode.Apex;
                        positionMode = PositionMode.Precise;
                        break;
                    case 82:
                    case 281:
                        lorlerixMode = LorlerixMode.ApexG2;
                        positionMode = PositionMode.Precise;
                        break;
                    default:
                        // The strict bounds make this 64 to 73 inclusive, so RefID 70 gives Ultra,
                        // while 74 fails every later check and ends up Standard.
                        if (gga.RefID < 74 && gga.RefID > 63)
                        {
                            lorlerixMode = LorlerixMode.Ultra;
                            positionMode = PositionMode.Precise;
                        }
                        else if (gga.RefID == 75 || (gga.RefID > 263 && gga.RefID < 274))
                        {
                            // Reached for RefID 75, or 264 to 273 inclusive.
                            lorlerixMode = LorlerixMode.UltraG2;
                            positionMode = PositionMode.Precise;
                        }
                        else if (gga.RefID == 0)
                        {
                            // RefID 0 is treated as a stand-alone fix with no correction.
                            lorlerixMode = LorlerixMode.Uncorrected;
                            positionMode = PositionMode.StandAlone;
                        }
                        else
                        {
                            // Every other ID, such as 100, is taken as a standard differential
                            // fix.
                            lorlerixMode = LorlerixMode.Standard;
                            positionMode = PositionMode.Differential;
                        }
                        break;
                }
            }
            else
            {
                // Without a reference ID, the quality-derived positionMode is left unchanged.
                lorlerixMode = LorlerixMode.Uncorrected;
            }

            // -1.0 marks a missing correction age, so it cannot be read as a real zero-second age.
            if (gga.HasAge) latency = gga.Age;
            else latency = -1.0;

            if (gga.HasTime) UpdateTime(gga.Time);

            return result;
        }

        private void UpdateTime(TimeOfDay timeOfDay)
        {
            // Only set time based on GGA if the system is not
            // giving a ZDA time. This is to keep consistency over
            // devices that have GGA and ZDA at different rates.
            if (!hasZDATime)
            {
                DateTime time = timeOfDay.ResolveToNow();
                TimeManager.Update(time);
            }
        }

        public bool SetFromZDA(ZDAMessage zda)
        {
            zdaTime = zda.DateTime;
            // Setting this flag makes UpdateTime ignore later GGA times until Reset clears it.
            hasZDATime = true;
            TimeManager.Update(zdaTime);
            return true;
        }

        public bool SetFromGST(GSTMessage gst)
        {
            // Because both modes are equal, this overload takes the semi-major axis unchanged.
            return SetFromGST(gst, OutputSDMode.OneSD, OutputSDMode.OneSD);
        }
        
        public bool SetFromGST(GSTMessage gst, OutputSDMode inputSDMode, OutputSDMode outputSDMode)
        {
            // All three standard deviations must be present; otherwise nothing is updated and
            // false is returned.
            if ((gst.Available & (GSTAvailable.SDLatitude | GSTAvailable.SDLongitude | GSTAvailable.SDHeight)) != (GSTAvailable.SDLatitude | GSTAvailable.SDLongitude | GSTAvailable.SDHeight))
            {
                return false;
            }
            if (inputSDMode == outputSDMode)
            {
                // Only the semi-major axis of the error ellipse is kept as the horizontal error.
                horizontalError = gst.SemiMajor;
            }
            else
            {
                Ellipse e;
                if (inputSDMode == OutputSDMode.OneSD)
                {
                    // The ellipse is built at its input confidence level and rescaled by
                    // SetPercent, and its rescaled semi-major axis becomes the horizontal error.
                    e = new Ellipse(gst.SemiMajor, gst.SemiMinor, SAngle.FromDegrees(gst.Orientation.Value), Ellipse.Percent.OneSD);
                    e.SetPercent(Ellipse.Percent.Percent95);
                    horizontalError = e.SemiMajor;
                }
                else if (inputSDMode == OutputSDMode.Percent95)
                {
                    // This is the reverse conversion: a 95 percent ellipse is scaled down to one
                    // standard deviation.
                    e = new Ellipse(gst.SemiMajor, gst.SemiMinor, SAngle.FromDegrees(gst.Orientation.Value), Ellipse.Percent.Percent95);
                    e.SetPercent(Ellipse.Percent.OneSD);
                    horizontalError = e.SemiMajor;
                }
                else
                {
                    // Any other input mode is not converted and leaves horizontalError unchanged.
                    return false;
                }
            }
            return true;
        }

        public bool SetFromGSV(GSVMessage gsv)
        {
            constellation.AddGSV(gsv);
            return true;
        }

        public bool SetFromGSA(GSAMessage gsa)
        {
            bool result = true;

            // The constellation is updated even when the DOP check below fails, so a false return
            // does not mean the message was ignored.
            constellation.AddGSA(gsa);

            // HDOP and PDOP are taken only when all three DOP flags are set; VDOP is required but
            // not stored.
            if ((gsa.DOPState & (GSADOP.PDOP | GSADOP.HDOP | GSADOP.VDOP)) == (GSADOP.PDOP | GSADOP.HDOP | GSADOP.VDOP))
            {
                hdop = gsa.HDOP;
                pdop = gsa.PDOP;
            }
            else result = false;
            return result;
        }

        public bool SetFromHDT(HDTMessage hdt)
        {
            headingHDT = hdt.Heading;
            return true;
        }

        public bool SetFromVTG(VTGMessage vtg)
        {
            // COG and SOG are means over the buffered history, while hasCOG and hasSOG reflect
            // only the newest message, which alone decides the return value.
            vtgBuffer.Add(vtg);
            hasCOG = vtg.HasCOG;
            hasSOG = vtg.HasKnots;
            cog = vtgBuffer.COGMeanDegrees;
            sog = vtgBuffer.SOGMeanKnots;
            return hasSOG && hasCOG;
        }

        public bool SetFromTHS(THSMessage ths)
        {
            headingTHS = ths.Heading;
            return true;
        }

        public bool SetFromLBand(ILBandStatus status)
        {
            // A null status leaves the tracker status and signal strength untouched.
            if (status == null) return false;

            lbandTrackerStatus = status.TrackerStatus;
            lbandSignalStrength = status.QualityPercent;
            
            return true;
        }

        #region ISystemStatus Members

        /// <summary>
        /// Outside code reads and writes the arrival states through these properties, since no
        /// SetFrom method changes them.
        /// </summary>
        public ArrivalState GGA
        {
            get { return ggaArrival; }
            set { ggaArrival = value; }
        }

        public ArrivalState ZDA
        {
            get { return zdaArrival; }
            set { zdaArrival = value; }
        }

        public ArrivalState GST
        {
            get { return gstArrival; }
            set { gstArrival = value; }
        }

        public ArrivalState GSV
        {
            get { return gsvArrival; }
            set { gsvArrival = value; }
        }

        public ArrivalState GSA
        {
            get { return gsaArrival; }
            set { gsaArrival = value; }
        }

        public ArrivalState VTG
        {
            get { return vtgArrival; }
            set { vtgArrival = value; }
        }

        public ArrivalState HeadingArrival
        {
            get { return headingArrival; }
            set { headingArrival = value; }
        }

        public ArrivalState Type59
        {
            get { return type59Arrival; }
            set { type59Arrival = value; }
        }

        public ArrivalState LBandStatus
        {
            get { return lbandArrival; }
            set { lbandArrival = value; }
        }

        public double LBandSignalStrength
        {
            get { return lbandSignalStrength; }
            set { lbandSignalStrength = value; }
        }

        public bool HasZDATime
        {
            get { return hasZDATime; }
        }

        public DateTime ZDATime
        {
            get { return zdaTime; }
        }

        public PositionMode PositionMode
        {
            get { return positionMode; }
        }

        public LorlerixMode LorlerixMode
        {
            get { return lorlerixMode; }
        }

        public SLatitude Latitude
        {
            get { return latitude; }
        }

        public SLongitude Longitude
        {
            get { return longitude; }
        }

        public double EllipsoidalHeight
        {
            get { return ellipsoidalHeight; }
        }

        public double GeoidalHeight
        {
            get { return geoidalHeight; }
        }

        public IConstellation Constellation
        {

            // Returns the live object, so callers see later GSV and GSA updates.
            get { return constellation; }
        }

        public double HorizontalError
        {
            get { return horizontalError; }
        }

        public double Latency
        {
            get { return latency; }
        }

        public double HDOP
        {
            get { return hdop; }
        }

        public double PDOP
        {
            get { return pdop; }
        }

        public double SOG
        {
            get { return sog; }
        }

        public double COG
        {
            get { return cog; }
        }

        public Heading HeadingHDT
        {
            get { return headingHDT; }
        }

        public Heading HeadingTHS
        {
            get { return headingTHS; }
        }

        /// <summary>
        /// Exposes the live buffer, so its window length can be changed through BufferMaxLength.
        /// </summary>
        public VTGBuffer VTGBuffer
        {
            get { return vtgBuffer; }
        }

        public TrackerStatus LBandTrackerStatus
        {
            get { return lbandTrackerStatus; }
        }
        #endregion
    }
}
