using System;
using System.Collections.Generic;
using System.Text;
using Lorlerix;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// A class to hold Solution information.
	/// </summary>
    public class LorlerixSolutions : LorlerixSolutionsInfo, IWelterexInfo
    {
        public static string Type = "LorlerixSolutions";
        public static int Ident = 2031;

		/// <summary>
		/// Scale factor for the TOW.
		/// </summary>
		public const double TowScaleFactor = 1E-3;

		private LorlerixSolType solType;
		private int _wnc;
		private TypeHolder<double> _tow;
		private LorlerixSolStatus _solStat;
		private TypeHolder<double> _latitude;
		private TypeHolder<double> _longitude;
		private TypeHolder<double> _height;
		private TypeHolder<float> _undulation;
		private TypeHolder<float> _latStdDev;
		private TypeHolder<float> _longStdDev;
		private TypeHolder<float> _hgtStdDev;
		private TypeHolder<float> _eastingNorthingCovariance;
		private TypeHolder<float> _semiMajorAxis;
		private TypeHolder<float> _semiMinorAxis;
		private TypeHolder<float> _orientationDegrees;
		private TypeHolder<float> _horizontalSpeedKnots;
		private TypeHolder<float> _cogDegrees;
		private TypeHolder<float> _verticalSpeedKnots;
		private TypeHolder<float> _mde;
		private TypeHolder<float> _horizontal_mde;
		private TypeHolder<float> _correctionLatency;
		private TypeHolder<float> _solAge;
		private TypeHolder<float> _pdop;
		private TypeHolder<float> _hdop;
		private TypeHolder<float> _vdop;
		private Degree _elevMaskDegrees;
		private TypeHolder<float> _heading;
		private TypeHolder<float> _headingStdDev;
		private TypeHolder<float> _headingOffset;
		private uint _utcOffset;
		private uint _status;
		private uint _numSatMasks;
		private byte _satsUsed;
		private List<constellation> _constellations;
		private uint _numStations;
		private List<string> _stationIds;
		private bool _ambiguitiesResolved;
		private bool _bestSolution;
		private bool _fTest;
		private bool _wTest;
		private DateTime _utc;
		private bool _velAvail;
		private bool _hdgAvail;

        #region constructors
	
		/// <summary>
		/// Default constructor.
		/// </summary>
		public LorlerixSolutions(): base(Type)
		{
			// Starts from the same cleared state that SetFrom uses on failure, with empty lists
			// rather than null.
			Zero();
		}

		#endregion // constructors

		/// <summary>
		/// Zero everything out.
		/// </summary>
	    public void Zero()
	    {
		    solType = LorlerixSolType.UNKNOWN;
		    // BAD is the cleared status, so GetPosition on a cleared object gives mode OFF and no
		    // position.
		    solStat = LorlerixSolStatus.BAD;
		    latitude = 0.0;
		    longitude = 0.0;
		    height = 0.0;
		    undulation = 0.0f;
		    latStdDev = 0.0f;
		    longStdDev = 0.0f;
		    hgtStdDev = 0.0f;
		    eastingNorthingCovariance = 0.0f;
		    semiMajorAxis = 0.0f;
		    semiMinorAxis = 0.0f;
		    orientationDegrees = 0.0f;
		    horizontalSpeedKnots = 0.0f;
		    cogDegrees = 0.0f;
		    verticalSpeedKnots = 0.0f;
		    mde = 0.0f;
		    horizontal_mde = 0.0f;
		    correctionLatency = 0.0f;
		    solAge = 0.0f;
		    pdop = 0.0f;
		    hdop = 0.0f;
		    vdop = 0.0f;
		    elevMaskDegrees = 0.0;
		    utcOffset = 0;
		    status = 0;
		    // New lists on each clear, so values filled by an earlier call are never mixed into
		    // the next one.
		    constellations = new List<constellation>();
		    stationIds = new List<string>();
	    }

		public virtual bool SetFrom(Message message)
		{
			// Clears any earlier result first, so an early false return leaves nothing from a
			// previous message.
			Zero();

			// Queries and other message types are turned away before any byte of the body is read.
			if (message.IsQuery)
				return false;
			if (message.GetType() != Type)
				return false;

			bool success = true;
			try
			{
				Bytes data = message.Data;
                BytesReader rd = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(rd, ByteOrder.PC);
			
				// message has TOW already in GPS seconds, rather than computing it from the TM/ TimeStamp, we
				// just set it directly.
				When = message.When;
				wnc = message.wnc;
				tow = message.tow;
				// tow holds milliseconds of week, so the scale gives seconds, e.g. 345600000 ms
				// becomes 345600 s, four days into week wnc.
				GPSTime tgps = new GPSTime(wnc, TowScaleFactor * (double)tow);
				utc = tgps.UTC;

				// The body is read in this exact order with fixed sizes, so moving, adding or
				// dropping a read shifts every field after it.
				solType = (LorlerixSolType)reader.ReadULong();
				
				solStat = (LorlerixSolStatus)reader.ReadULong();
				latitude = reader.ReadDouble();
				longitude = reader.ReadDouble();
				height = reader.ReadDouble();
				undulation = reader.ReadSingle();
				latStdDev = reader.ReadSingle();
				longStdDev = reader.ReadSingle();
				hgtStdDev = reader.ReadSingle();
				eastingNorthingCovariance = reader.ReadSingle();
				semiMajorAxis = reader.ReadSingle();
				semiMinorAxis = reader.ReadSingle();
				orientationDegrees = reader.ReadSingle();
				horizontalSpeedKnots = reader.ReadSingle();
				cogDegrees = reader.ReadSingle();
				verticalSpeedKnots = reader.ReadSingle();
				mde = reader.ReadSingle();
				horizontal_mde = reader.ReadSingle();
				correctionLatency = reader.ReadSingle();
				solAge = reader.ReadSingle();
				pdop = reader.ReadSingle();
				hdop = reader.ReadSingle();
				vdop = reader.ReadSingle();
 
				// Read as a 4-byte float like its neighbours and converted to Degree.
				elevMaskDegrees = (Degree)reader.ReadSingle();

				heading = reader.ReadSingle();
				headingStdDev = reader.ReadSingle();
				headingOffset = reader.ReadSingle();
				utcOffset = reader.ReadULong();
				status = reader.ReadULong();

				// the status bits are stored as read, the flags are derived from them.
				bestSolution = (status & 0x00000001) == 0x00000001;
				ambiguitiesResolved = (status & 0x00000002) == 0x00000002;
				fTest = (status & 0x00000004) == 0x00000004;
				wTest = (status & 0x00000008) == 0x00000008;
				velAvail = (status & 0x00000010) == 0x00000010;
				hdgAvail = (status & 0x00000020) == 0x00000020;

				// The count comes from the message, and each mask is three 4-byte values, system
				// then set1 then set2.
				numSatMasks = reader.ReadULong();
				for (int i = 0; i < numSatMasks; i++)
				{
					constellation c = new constellation();
					if (c.SetFrom(reader))
						constellations.Add(c);
					else
					{
						// A mask that cannot be read clears everything read so far, so no partial
						// list is kept.
						Zero();
						return false;
					}
				}

				// The station count follows the last mask, so it can only be read after all masks
				// are consumed.
				numStations = reader.ReadULong();

				//list of stations used in the solution
				for (int i = 0; i < numStations; i++)
				{
					// Each station name takes exactly 4 bytes, and trailing null padding is
					// trimmed, so a short name like a 3-letter one keeps only its letters.
					byte[] nextId = new byte[4];
					for (int j = 0; j < 4; j++)
						nextId[j] = reader.ReadByte();

					stationIds.Add(Encoding.ASCII.GetString(nextId, 0, 4).Trim(new char[] {'\0'}));
				}

				// Runs only after every mask is read, and fills each constellation's numbers and
				// satsUsed from the masks.
				satellitesUsed(constellations);

			}
			catch (Exception)
			{
				// Any read error, such as data ending early, is caught here, and the object is
				// then cleared so no half-filled result remains.
				success = false;
			}

			if (!success)
				Zero();
			return success;
		}

		private void satellitesUsed(List<constellation> local)
		{
			// satsUsed is a byte and is not checked, so more than 255 set bits across all masks
			// wrap around.
			satsUsed = 0;
			// The constellation is a struct, but prns is a list it holds by reference, so the
			// numbers added here reach the list inside constellations.
			foreach (constellation c in local)
			{
				// Copies of the masks: the loop shifts them right each pass, and only the
				// constellation's own fields must keep the values as read.
				uint set1 = c.set1;
				uint set2 = c.set2;
				// Both 32-bit masks are walked together, least significant bit first, so each pass
				// tests bit i of set1 and bit i of set2.
				for (int i = 0; i < 32; i++)
				{
					if ((set1 & 0x0001) == 0x0001)
					{
						// Bit i of set1 gives the number i + 1, so bit 0 is 1 and bit 31 is 32;
						// bit i of set2 gives i + 33, so set2 holds 33 to 64.
						c.prns.Add((i + 1).ToString());
						satsUsed++;
					}

					if ((set2 & 0x0001) == 0x0001)
					{
						c.prns.Add((i + 33).ToString());
						satsUsed++;
					}
					set1 >>= 1;
					set2 >>= 1;
				}
			}
		}


        public API.Position GetPosition()
		{
			API.Position retval = new API.Position();
			FixInfo fix = new FixInfo();
			List<constellation> local = new List<constellation>();
			bool galileoUsed = false;
			bool glonassUsed = false;
			bool beidouUsed = false;
			bool qzssUsed = false;

			// Only a status other than BAD fills position, time and satellite count, and a BAD
			// status leaves them as a new Position and FixInfo hold them.
			if (solStat != LorlerixSolStatus.BAD)
			{
				Spheroid ellipsoid;
				// at the moment, this is not available in the messages.
				ellipsoid = IXMETRA.Coord.Spheroid.WGS84;
				Geog local_geog = new Geog();
				local_geog.Latitude = new IXMETRA.Coord.Latitude(Angle.FromDegrees((double)latitude));
				local_geog.Longitude = new IXMETRA.Coord.Longitude(Angle.FromDegrees((double)longitude));
				// Adds the undulation to the ellipsoid height as read from the message.
				local_geog.Height = (double)height + (float)undulation;

				retval.Geog = local_geog;

				GeoidSeparation calculator = new GeoidSeparation();

				// convert the time to utc
				GPSTime g = new GPSTime(this.wnc, TowScaleFactor * (double)tow);
				DateTime utcTime = g.UTC;
				retval.UTCTime = utcTime;
				fix.NmrSV = satsUsed;
				fix.UTCTime = utcTime;
			}
			else
			{
				fix.Mode = PositionMode.NoPosition;
				fix.Service = PositionService.Unknown;
				// Resetting the type sends a BAD status through the UNKNOWN case below, so its
				// mode stays OFF whatever type was read.
				solType = LorlerixSolType.UNKNOWN;
			}


			switch (solType)
			{
				case LorlerixSolType.UNKNOWN:
					fix.Mode = PositionMode.NoPosition;
					break;
				case LorlerixSolType.UNCORRECTED:
					fix.Mode = PositionMode.StandAlone;
					fix.Service = PositionService.Standalone;
					break;
				case LorlerixSolType.DIFFERENTIAL:
					fix.Mode = PositionMode.Differential;
					foreach (constellation aC in constellations)
					{
						constellation tempC = aC;
						switch (tempC.system)
						{
							case LorlerixSystemType.GLONASS:
							    glonassUsed = true;
								break;
							default:
								break;
						}
					}
					if (glonassUsed) fix.Service = PositionService.StandardPlus;
					else fix.Service = PositionService.Standard;
					break;
				// SBAS and RTK set only the mode and leave fix.Service as FixInfo makes it.
				case LorlerixSolType.SBAS:
					fix.Mode = PositionMode.SBAS;
					break;
				case LorlerixSolType.APEX:
					fix.Mode = PositionMode.Precise;
					foreach (constellation aC in constellations)
					{
						constellation tempC = aC;
						switch (tempC.system)
						{
						    case LorlerixSystemType.GPS:
						        break;
							case LorlerixSystemType.GLONASS:
							    glonassUsed = true;
							    break;
							case LorlerixSystemType.GALILEO:
							    galileoUsed = true;
							    break;
							case LorlerixSystemType.INMARSAT:
								break;
							case LorlerixSystemType.BEIDOU:
							    beidouUsed = true;
							    break;
						    case LorlerixSystemType.QZSS:
						        qzssUsed = true;
						        break;
						    case LorlerixSystemType.UNKNOWN:
						        break;
						}
					}
					// More than two masks with Galileo, BeiDou or QZSS present gives REF_AG_GLN
					// ahead of the GLONASS choice. Two or fewer masks fall through to the GLONASS
					// test below.
					if (constellations.Count > 2 && (galileoUsed || beidouUsed || qzssUsed))
					{
                        fix.Service = PositionService.GNSS;
					    break;
					}
                    else if (glonassUsed) fix.Service = PositionService.Apex2;
                    else fix.Service = PositionService.Apex;
					break;
				case LorlerixSolType.ULTRA:
					fix.Mode = PositionMode.Precise;
					foreach (constellation aC in constellations)
					{
						if (aC.system == LorlerixSystemType.GLONASS) glonassUsed = true;
					}
					if (glonassUsed) fix.Service = PositionService.Ultra2;
					else fix.Service = PositionService.Ultra;
					break;
				case LorlerixSolType.RTK:
					fix.Mode = PositionMode.RTK;
					break;
				default:
					fix.Mode = PositionMode.Unknown;
					break;
			}

			retval.FixInfo = fix;

			return retval;
		}

		/// <summary>
		/// HDOP
		/// </summary>
		public double HDOP
		{
			// The float is returned as a double. PDOP and VDOP below do the same.
			get { return (float)this.hdop; }
		}

		/// <summary>
		/// PDOP
		/// </summary>
		public double PDOP
		{
			get { return (float)this.pdop; }
		}

		/// <summary>
		/// VDOP
		/// </summary>
		public double VDOP
		{
			get { return (float)this.vdop; }
		}

		/// <summary>
		/// Elevation Mask.
		/// </summary>
		public Degree ElevMask
		{
			get { return elevMaskDegrees; }
		}

		/// <summary>
		/// Solution Type.
		/// </summary>
		public LorlerixSolType SolType
		{
			get { return solType; }
		}

        /// <summary>
        /// GPS Week Number. 
        /// </summary>
        public int wnc
        {
            get { return _wnc; }
            set { _wnc = value; }
        }

        /// <summary>
        /// GPS Millisecond of Week (scale of 1E-3)
        /// </summary>
        public TypeHolder<double> tow
        {
            get { return _tow; }
            set { _tow = value; }
        }

        /// <summary>
        /// Solution Status
        /// </summary>
        public LorlerixSolStatus solStat
        {
            get { return _solStat; }
            set { _solStat = value; }
        }

        /// <summary>
        /// WGS ellipsoid user latitude.
        /// </summary>
        public TypeHolder<double> latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }

        /// <summary>
        /// WGS ellipsoid user longitude.
        /// </summary>
        public TypeHolder<double> longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        /// <summary>
        /// WGS ellipsoid user height above ellipsoid (meters).
        /// </summary>
        public TypeHolder<double> height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Geoid undulation (N) value (meters).
        /// </summary>
        public TypeHolder<float> undulation
        {
            get { return _undulation; }
            set { _undulation = value; }
        }

        /// <summary>
        /// Standard deviation of latitude (meters).
        /// </summary>
        public TypeHolder<float> latStdDev
        {
            get { return _latStdDev; }
            set { _latStdDev = value; }
        }

        /// <summary>
        /// Standard deviation of longitude (meters).
        /// </summary>
        public TypeHolder<float> longStdDev
        {
            get { return _longStdDev; }
            set { _longStdDev = value; }
        }

        /// <summary>
        /// Standard deviation of height (meters).
        /// </summary>
        public TypeHolder<float> hgtStdDev
        {
            get { return _hgtStdDev; }
            set { _hgtStdDev = value; }
        }

        /// <summary>
        /// Covariance between Easting and Northing.
        /// </summary>
        public TypeHolder<float> eastingNorthingCovariance
        {
            get { return _eastingNorthingCovariance; }
            set { _eastingNorthingCovariance = value; }
        }

        /// <summary>
        /// Semi-major axis of error ellipse (meters at ML 95% Confidence Level).
        /// </summary>
        public TypeHolder<float> semiMajorAxis
        {
            get { return _semiMajorAxis; }
            set { _semiMajorAxis = value; }
        }

        /// <summary>
        /// Semi-minor axis of error ellipse (meters at ML 95% Confidence Level).
        /// </summary>
        public TypeHolder<float> semiMinorAxis
        {
            get { return _semiMinorAxis; }
            set { _semiMinorAxis = value; }
        }

        /// <summary>
        /// Orientation of error ellipse (Degrees at ML 95% Confidence Level).
        /// </summary>
        public TypeHolder<float> orientationDegrees
        {
            get { return _orientationDegrees; }
            set { _orientationDegrees = value; }
        }

        /// <summary>
        /// Horizontal Speed (Knots).
        /// </summary>
        public TypeHolder<float> horizontalSpeedKnots
        {
            get { return _horizontalSpeedKnots; }
            set { _horizontalSpeedKnots = value; }
        }

        /// <summary>
        /// Course over ground (degrees clockwise from North (true)).
        /// </summary>
        public TypeHolder<float> cogDegrees
        {
            get { return _cogDegrees; }
            set { _cogDegrees = value; }
        }

        /// <summary>
        /// Vertical Speed (Knots, positive indicates increasing altitude).
        /// </summary>
        public TypeHolder<float> verticalSpeedKnots
        {
            get { return _verticalSpeedKnots; }
            set { _verticalSpeedKnots = value; }
        }

        /// <summary>
        /// Maximum (95%) vertical distance error (meters at ML 95% Confidence Level).
        /// </summary>
        public TypeHolder<float> mde
        {
            get { return _mde; }
            set { _mde = value; }
        }

        /// <summary>
        /// Maximum (95%) horizontal distance error (meters at ML 95% Confidence Level).
        /// </summary>
        public TypeHolder<float> horizontal_mde
        {
            get { return _horizontal_mde; }
            set { _horizontal_mde = value; }
        }

        /// <summary>
        /// Time between last correction used and current SPS position time (seconds).
        /// </summary>
        public TypeHolder<float> correctionLatency
        {
            get { return _correctionLatency; }
            set { _correctionLatency = value; }
        }

        /// <summary>
        /// Differential solution age (seconds).
        /// This will be 0.0 for all non-differential fix types.
        /// </summary>
        public TypeHolder<float> solAge
        {
            get { return _solAge; }
            set { _solAge = value; }
        }

        /// <summary>
        /// Position dilution of precision.
        /// </summary>
        public TypeHolder<float> pdop
        {
            get { return _pdop; }
            set { _pdop = value; }
        }

        /// <summary>
        /// Horizontal dilution of precision.
        /// </summary>
        public TypeHolder<float> hdop
        {
            get { return _hdop; }
            set { _hdop = value; }
        }

        /// <summary>
        /// Vertical dilution of precision.
        /// </summary>
        public TypeHolder<float> vdop
        {
            get { return _vdop; }
            set { _vdop = value; }
        }

        /// <summary>
        /// Elevation mask used for the solution (degrees from horizon).
        /// </summary>
        public Degree elevMaskDegrees
        {
            get { return _elevMaskDegrees; }
            set { _elevMaskDegrees = value; }
        }

        /// <summary>
        /// Moving baseline heading solution (degrees).
        /// </summary>
        public TypeHolder<float> heading
        {
            get { return _heading; }
            set { _heading = value; }
        }

        /// <summary>
        /// Standard deviation of the moving baseline heading solution (degrees).
        /// </summary>
        public TypeHolder<float> headingStdDev
        {
            get { return _headingStdDev; }
            set { _headingStdDev = value; }
        }

        /// <summary>
        /// Moving baseline heading offset relative to master-rover line (degrees).
        /// </summary>
        public TypeHolder<float> headingOffset
        {
            get { return _headingOffset; }
            set { _headingOffset = value; }
        }

        /// <summary>
        /// Seconds offset from GPS time to UTC time. Resolution is 1 second.
        /// </summary>
        public uint utcOffset
        {
            get { return _utcOffset; }
            set { _utcOffset = value; }
        }

        /// <summary>
        /// Solution Status bits.
        /// </summary>
        public uint status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Number of satellite masks to follow.
        /// </summary>
        public uint numSatMasks
        {
            get { return _numSatMasks; }
            set { _numSatMasks = value; }
        }

        /// <summary>
        /// Number of satellites used in solution.
        /// </summary>
        public byte satsUsed
        {
            get { return _satsUsed; }
            set { _satsUsed = value; }
        }

        /// <summary>
        /// Constellations used in the solution.
        /// </summary>
        public List<constellation> constellations
        {
            get { return _constellations; }
            set { _constellations = value; }
        }

        /// <summary>
        /// Number of stations used in solution (stations have 4-byte names).
        /// </summary>
        public uint numStations
        {
            get { return _numStations; }
            set { _numStations = value; }
        }

        /// <summary>
        /// Stations used in the solution.
        /// </summary>
        public List<string> stationIds
        {
            get { return _stationIds; }
            set { _stationIds = value; }
        }

        /// <summary>
        /// RTK ambiguities are resolved.
        /// </summary>
        public bool ambiguitiesResolved
        {
            get { return _ambiguitiesResolved; }
            set { _ambiguitiesResolved = value; }
        }

        /// <summary>
        /// True if this is the best solution.
        /// </summary>
        public bool bestSolution
        {
            get { return _bestSolution; }
            set { _bestSolution = value; }
        }

        /// <summary>
        /// False indicates the F-Test has failed due to bad data.
        /// </summary>
        public bool fTest
        {
            get { return _fTest; }
            set { _fTest = value; }
        }

        /// <summary>
        /// False indicates the W-Test has failed due to bad data.
        /// </summary>
        public bool wTest
        {
            get { return _wTest; }
            set { _wTest = value; }
        }

        /// <summary>
        /// UTC time of the message.
        /// </summary>
        public DateTime utc
        {
            get { return _utc; }
            set { _utc = value; }
        }

        /// <summary>
        /// Velocity is available/unavailable.
        /// </summary>
        public bool velAvail
        {
            get { return _velAvail; }
            set { _velAvail = value; }
        }

        /// <summary>
        /// Heading is available/unavailable.
        /// </summary>
        public bool hdgAvail
        {
            get { return _hdgAvail; }
            set { _hdgAvail = value; }
        }

        #region SubClasses

        /// <summary>
        /// Satellite mask of one constellation.
        /// </summary>
        public struct constellation
        {
            /// <summary>
            /// Lorlerix system type for a given set of 'active' SVs
            /// </summary>
            public LorlerixSystemType system;
            /// <summary>
            /// Set 1 active SVs
            /// </summary>
            public uint set1;
            /// <summary>
            /// Set 2 active SVs
            /// </summary>
            public uint set2;
            /// <summary>
            /// Satellites in solution.
            /// </summary>
            public List<string> prns;

            public void reset()
            {
                set1 = 0;
                set2 = 0;
                prns = new List<string>();
            }

            public bool SetFrom(OrderedBinaryReader reader)
            {
                // Sets both masks to zero and gives a new number list before reading, so a read
                // failure never leaves old bits behind.
                reset();
                try
                {
                    // Three 4-byte values, in this order, make up one mask. A failure at any of
                    // them returns false, and the caller then clears the whole solution.
                    system = (LorlerixSystemType)reader.ReadULong();
                    set1 = reader.ReadULong();
                    set2 = reader.ReadULong();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion //SubClasses
    }
}
