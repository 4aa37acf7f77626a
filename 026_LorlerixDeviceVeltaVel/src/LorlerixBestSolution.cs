/*
 * Decodes one binary solution message into position, accuracy, velocity, DOP, status and
 * satellite-usage fields, and builds a Position with fix information from them. SetFrom clears
 * every field with Zero and accepts only a non-query message whose type matches. It then reads
 * fixed fields in PC byte order, a count-prefixed list of constellation masks and a count-prefixed
 * list of four-byte station ids. satellitesUsed turns the masks into PRN strings and a satellite
 * total, and GetPosition maps the decoded state to a mode and service. A failed decode leaves the
 * object zeroed and returns false.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using System.Collections.Generic;
using System.Text;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
	public class LorlerixBestSolution : GPSPositionInfo, IWelterexInfo
	{
		public const double TowScaleFactor = 0.001;		// Time Of Week in milliseconds
		/// <summary>
		/// SetFrom compares message.GetType() against this name, so an instance only decodes
		/// messages whose type string equals it.
		/// </summary>
		public static string Type = "LorlerixBestSolution";
		public static int Ident = 2030;

		/// <summary>
		/// Zero runs here so the constellation and station lists are never null, even before the
		/// first decode.
		/// </summary>
		public LorlerixBestSolution() : base(Type) 
		{
			Zero();
		}

		/// <summary>
		/// Fresh lists are allocated rather than cleared, so a list a caller took from an earlier
		/// decode keeps its contents. wnc, tow, utc, the six status flags, the two counts and
		/// satsUsed are left as they were.
		/// </summary>
		public void Zero()
		{
			// BAD is the status GetPosition tests to skip filling the geographic part of the
			// Position.
			solType = LorlerixSolType.UNKNOWN;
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
			heading = 0.0f;
			headingStdDev = 0.0f;
			headingOffset = 0.0f;
			utcOffset = 0;
			status = 0;
			constellations = new List<constellation>();
			stationIds = new List<string>();
		}

		/// <summary>
		/// Zero runs before the checks, so a rejected query or wrong-type message also wipes the
		/// previously decoded data.
		/// </summary>
		public virtual bool SetFrom(Message message)
		{
			Zero();

			if (message.IsQuery) return false;
			if (message.GetType() != Type) return false;

			bool ok = true;
			try
			{
				// Every read below advances the same stream, so the payload is consumed strictly
				// in the order of these calls.
				IXMETRA.IO.Bytes b = message.Data as IXMETRA.IO.Bytes;
				BytesReader bReader = new BytesReader(b);
				OrderedBinaryReader reader = new OrderedBinaryReader(bReader, ByteOrder.PC);

				// Time and week number come from the message itself, not from the payload bytes.
				base.When = message.When;
				wnc = message.wnc;
				tow = (double)message.tow;

				// Time of week arrives in milliseconds and is scaled to seconds, e.g. 345600000
				// becomes 345600.0 s.
				GPSTime val = new GPSTime(wnc, TowScaleFactor * (double)tow);
				utc = val.UTC;
				// From here the read order is the wire layout; moving, adding or dropping one read
				// shifts every later field.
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
				elevMaskDegrees = reader.ReadSingle();
				heading = reader.ReadSingle();
				headingStdDev = reader.ReadSingle();
				headingOffset = reader.ReadSingle();
				utcOffset = reader.ReadULong();
				status = reader.ReadULong();

				// Each flag is one bit of status, from bit 0 up to bit 5. For example status 33
				// (bits 0 and 5) sets bestSolution and hdgAvail and clears the other four.
				bestSolution = (((status & 1u) == 1u) ? true : false);
				ambiguitiesResolved = (((status & 2u) == 2u) ? true : false);
				fTest = (((status & 4u) == 4u) ? true : false);
				wTest = (((status & 8u) == 8u) ? true : false);
				velAvail = (((status & 16u) == 16u) ? true : false);
				hdgAvail = (((status & 32u) == 32u) ? true : false);

				// A failed constellation record zeros the object and returns false at once,
				// without reaching the catch or the station list.
				numSatMasks = reader.ReadULong();
				for (int i=0;i<numSatMasks;i++)
				{
					constellation e = new constellation();
					// constellation is a struct, so the list stores a copy of e, but both copies
					// share the same prns list object.
					if (e.SetFrom(reader)) 
					{
						constellations.Add(e);
					}
					else
					{
						Zero();
						return false;
					}
				}

				numStations = reader.ReadULong();
				for (int i=0;i<numStations;i++)
				{
					// Each id is four raw bytes read as ASCII with NUL characters trimmed from
					// both ends, e.g. '1','2',0,0 gives "12".
					byte[] ids = new byte[4];
					for (int j=0;j<4;j++) ids[j] = reader.ReadByte();
					stationIds.Add(ASCIIEncoding.ASCII.GetString(ids, 0, 4).Trim(new char[]{'\0'}));
				}

				// Runs only after both lists are complete; it fills each stored constellation's
				// prns list and sets satsUsed.
				satellitesUsed(constellations);
			}
			catch(Exception)
			{
				ok = false;
			}
			if (!ok) Zero();
			return ok;
		}

		/// <summary>
		/// Counts every set bit in each constellation's two 32-bit masks and records a PRN string
		/// for each one. Bit j of the first mask maps to PRN j+1, or to j+193 for QZSS and j+120
		/// for SBAS, and bit j of the second mask to the PRN 32 above that. For example, bit 2 set
		/// in a QZSS first mask gives "195". satsUsed is a byte, so a total above 255 wraps.
		/// </summary>
		private void satellitesUsed(List<constellation> local)
		{
			// The total is rebuilt from scratch on every call, so it never adds to an earlier
			// count.
			satsUsed = 0;
			foreach (constellation vs in local)
			{
				byte extra;
				const int PRNs = 32;
				// Local copies are shifted instead of the struct fields, so set1 and set2 keep
				// their original masks.
				uint ss1 = vs.set1;
				uint ss2 = vs.set2;
				for (int j=0; j<PRNs; j++)
				{
					// Bit j of the second mask stands for the PRN 32 above bit j of the first.
					if ((ss1 & 1) == 1) 
					{
						extra=1;		// e.g. extra=1 means a zero-based array, where the reported data is 1-based.
						if (vs.system == LorlerixSystemType.QZSS)
							extra = 193;	// from Novatel6 manual PRN for QZSS are presented form 193 to 200.

						if (vs.system == LorlerixSystemType.SBAS)
							extra = 120;	// SBAS PRN start from 120.

						// vs is a foreach copy of the struct, but prns is a shared list reference,
						// so the add lands in the element stored in constellations.
						vs.prns.Add((j+extra).ToString());
						satsUsed++;
					}
					if ((ss2 & 1) == 1) 
					{	
						extra=1;		// e.g. extra=1 means a zero-based array, where the reported data is 1-based.
						if (vs.system == LorlerixSystemType.QZSS)
						   extra = 193;

						if (vs.system == LorlerixSystemType.SBAS)
							extra = 120;
				
						// For a GPS entry, bit 0 of the second mask gives 0+1+32 = "33".
						vs.prns.Add((j+extra+PRNs).ToString());
						satsUsed++;
					}
					// Shifting after both tests means bit j of each mask is the lowest bit on
					// iteration j.
					ss1 >>= 1;
					ss2 >>= 1;
				}
			}
		}
		/// <summary>
		/// Builds a Position from the last decode. When solStat is not BAD it fills coordinates,
		/// UTC time and the satellite count. Otherwise the geographic part stays default and
		/// solType is overwritten with UNKNOWN, which SolType then reports as well.
		/// </summary>
		public Position GetPosition()
		{
			Position pos = new Position();
			FixInfo fi = new FixInfo();

			List<constellation> local = constellations as List<constellation>;

			bool contains_glo = false;
			bool contains_gal = false;
			bool contains_bd = false;
			bool containsQzss = false;

			if (solStat != LorlerixSolStatus.BAD)
			{
				Spheroid defaultSpheroid = Spheroid.WGS84;
				Geog geog = new Geog();
				geog.Latitude = new Latitude(Angle.FromDegrees((double)latitude));
				geog.Longitude = new Longitude(Angle.FromDegrees((double)longitude));
				// Height is stored as height plus undulation, e.g. 50.0 + 30.5 gives 80.5.
				geog.Height = (double)height + (float)undulation;
				pos.Geog = geog;
				GeoidSeparation goi = new GeoidSeparation();

				
				// UTC is recomputed from wnc and tow with the same scaling SetFrom used, so it
				// matches the utc property.
				GPSTime val = new GPSTime(wnc, TowScaleFactor * (double)tow);
				DateTime intime = val.UTC;

				pos.UTCTime = intime;

				fi.NmrSV = (int)satsUsed;
				fi.UTCTime = intime;
			}
			else
			{
				fi.Mode = PositionMode.Unknown;
				fi.Service = PositionService.Unknown;

				// This write is what sends the switch below to the UNKNOWN case.
				solType = LorlerixSolType.UNKNOWN;
			}

			// SBAS, RTK and UNKNOWN set only the mode, so Service keeps whatever value FixInfo
			// starts with unless the BAD branch already set it.
			switch (solType)
			{
				case LorlerixSolType.UNKNOWN:
					fi.Mode = PositionMode.Unknown;
					break;


				case LorlerixSolType.UNCORRECTED:
					fi.Mode = PositionMode.StandAlone;
					fi.Service = PositionService.Standalone;
					break;

				case LorlerixSolType.STANDARD:
					fi.Mode = PositionMode.StandAlone;
					// Only GLONASS presence matters for this type: any GLONASS entry gives Glonass
					// service, and anything else, including an empty list, gives GPSOnly.
					foreach (constellation ct in local)
					{
						switch (ct.system)
						{
							case LorlerixSystemType.GPS: break;
							case LorlerixSystemType.GLONASS: contains_glo = true; break;
							case LorlerixSystemType.QZSS: break;
							default: break;
						}
					}

					if (contains_glo)
						fi.Service = PositionService.Glonass;
					else
						fi.Service = PositionService.GPSOnly;	//not GLONASS

					break;

				case LorlerixSolType.DIFFERENTIAL:
					fi.Mode = PositionMode.Differential;
					fi.Service = PositionService.DGPS;
					break;

				case LorlerixSolType.SBAS:
					fi.Mode = PositionMode.SBAS;
					break;

				case LorlerixSolType.APEX:
					fi.Mode = PositionMode.Precise;

					foreach (constellation ct in local)
					{
						switch (ct.system)
						{
							case LorlerixSystemType.GPS: break;
							case LorlerixSystemType.GLONASS: contains_glo = true; break;
							case LorlerixSystemType.GALILEO: contains_gal = true; break;
							case LorlerixSystemType.BEIDOU: contains_bd = true; break;
							case LorlerixSystemType.QZSS: containsQzss = true; break;
							default: break;
						}
					}

				// Needs more than two constellations for GNSS, e.g. GPS, GLONASS and GALILEO gives
				// GNSS, GPS and GLONASS gives Apex2, and GPS and GALILEO alone gives Apex.
				if ((local.Count > 2) && (contains_gal || contains_bd || containsQzss)) 
					fi.Service = PositionService.GNSS;
				else if (contains_glo) 
					fi.Service = PositionService.Apex2;
				else 
					fi.Service = PositionService.Apex;
					break;

				case LorlerixSolType.ULTRA:
					fi.Mode = PositionMode.Precise;
					foreach (constellation ct in local)
					{
						// GLONASS presence alone chooses between Ultra2 and Ultra.
						if (ct.system == LorlerixSystemType.GLONASS) contains_glo = true;
					}

					if (contains_glo)
						fi.Service = PositionService.Ultra2;
					else
						fi.Service = PositionService.Ultra;

					break;

				case LorlerixSolType.RTK:
					fi.Mode = PositionMode.RTK;
					break;

				default:
					fi.Mode = PositionMode.Unknown;
					break;
			}

			pos.FixInfo = fi;
			return pos;
		}

		public LorlerixSolType SolType
		{
			get {return solType;}
		}

		public double HDOP
		{
			// The stored single-precision value is cast to float and widened to double, so
			// precision stays that of a float.
			get { return (float)hdop; }
		}

		public double PDOP
		{
			get { return (float)pdop; }
		}

		public double VDOP
		{
			get { return (float)vdop; }
		}

		public Degree ElevMask
		{
			get { return elevMaskDegrees; }
		}

		private LorlerixSolType solType;
		private DateTime _utc;
		public DateTime utc { get { return _utc; } set { _utc = value; } }
		private int _wnc;
		public int wnc { get { return _wnc; } set { _wnc = value; } }
		private TypeHolder<double> _tow;
		/// <summary>
		/// Holds the time of week as read, in milliseconds; callers scale it by TowScaleFactor to
		/// get seconds.
		/// </summary>
		public TypeHolder<double> tow { get { return _tow; } set { _tow = value; } }
		private LorlerixSolStatus _solStat;
		public LorlerixSolStatus solStat { get { return _solStat; } set { _solStat = value; } }
		private TypeHolder<double> _latitude;
		public TypeHolder<double> latitude { get { return _latitude; } set { _latitude = value; } }
		private TypeHolder<double> _longitude;
		public TypeHolder<double> longitude { get { return _longitude; } set { _longitude = value; } }
		private TypeHolder<double> _height;
		public TypeHolder<double> height { get { return _height; } set { _height = value; } }
		private TypeHolder<float> _undulation;
		public TypeHolder<float> undulation { get { return _undulation; } set { _undulation = value; } }
		private TypeHolder<float> _latStdDev;
		public TypeHolder<float> latStdDev { get { return _latStdDev; } set { _latStdDev = value; } }
		private TypeHolder<float> _longStdDev;
		public TypeHolder<float> longStdDev { get { return _longStdDev; } set { _longStdDev = value; } }
		private TypeHolder<float> _hgtStdDev;
		public TypeHolder<float> hgtStdDev { get { return _hgtStdDev; } set { _hgtStdDev = value; } }
		private TypeHolder<float> _eastingNorthingCovariance;
		public TypeHolder<float> eastingNorthingCovariance { get { return _eastingNorthingCovariance; } set { _eastingNorthingCovariance = value; } }
		private TypeHolder<float> _semiMajorAxis;
		public TypeHolder<float> semiMajorAxis { get { return _semiMajorAxis; } set { _semiMajorAxis = value; } }
		private TypeHolder<float> _semiMinorAxis;
		public TypeHolder<float> semiMinorAxis { get { return _semiMinorAxis; } set { _semiMinorAxis = value; } }
		private TypeHolder<float> _orientationDegrees;
		public TypeHolder<float> orientationDegrees { get { return _orientationDegrees; } set { _orientationDegrees = value; } }
		private TypeHolder<float> _horizontalSpeedKnots;
		public TypeHolder<float> horizontalSpeedKnots { get { return _horizontalSpeedKnots; } set { _horizontalSpeedKnots = value; } }
		private TypeHolder<float> _cogDegrees;
		public TypeHolder<float> cogDegrees { get { return _cogDegrees; } set { _cogDegrees = value; } }
		private TypeHolder<float> _verticalSpeedKnots;
		public TypeHolder<float> verticalSpeedKnots { get { return _verticalSpeedKnots; } set { _verticalSpeedKnots = value; } }
		private TypeHolder<float> _mde;
		public TypeHolder<float> mde { get { return _mde; } set { _mde = value; } }
		private TypeHolder<float> _horizontal_mde;
		public TypeHolder<float> horizontal_mde { get { return _horizontal_mde; } set { _horizontal_mde = value; } }
		private TypeHolder<float> _correctionLatency;
		public TypeHolder<float> correctionLatency { get { return _correctionLatency; } set { _correctionLatency = value; } }
		private TypeHolder<float> _solAge;
		public TypeHolder<float> solAge { get { return _solAge; } set { _solAge = value; } }
		private TypeHolder<float> _pdop;
		public TypeHolder<float> pdop { get { return _pdop; } set { _pdop = value; } }
		private TypeHolder<float> _hdop;
		public TypeHolder<float> hdop { get { return _hdop; } set { _hdop = value; } }
		private TypeHolder<float> _vdop;
		public TypeHolder<float> vdop { get { return _vdop; } set { _vdop = value; } }
		private Degree _elevMaskDegrees;
		public Degree elevMaskDegrees { get { return _elevMaskDegrees; } set { _elevMaskDegrees = value; } }
		private TypeHolder<float> _heading;
		public TypeHolder<float> heading { get { return _heading; } set { _heading = value; } }
		private TypeHolder<float> _headingStdDev;
		public TypeHolder<float> headingStdDev { get { return _headingStdDev; } set { _headingStdDev = value; } }
		private TypeHolder<float> _headingOffset;
		public TypeHolder<float> headingOffset { get { return _headingOffset; } set { _headingOffset = value; } }
		private uint _utcOffset;
		public uint utcOffset { get { return _utcOffset; } set { _utcOffset = value; } }
		private uint _status;
		public uint status { get { return _status; } set { _status = value; } }
		private uint _numSatMasks;
		public uint numSatMasks { get { return _numSatMasks; } set { _numSatMasks = value; } }
		private byte _satsUsed;
		/// <summary>
		/// A byte, so satellitesUsed's count wraps past 255.
		/// </summary>
		public byte satsUsed { get { return _satsUsed; } set { _satsUsed = value; } }
		private List<constellation> _constellations;
		/// <summary>
		/// After a successful decode each entry's prns list holds the PRN strings satellitesUsed
		/// derived from its masks.
		/// </summary>
		public List<constellation> constellations { get { return _constellations; } set { _constellations = value; } }

		private uint _numStations;
		public uint numStations { get { return _numStations; } set { _numStations = value; } }

		private List<string> _stationIds;
		public List<string> stationIds { get { return _stationIds; } set { _stationIds = value; } }

		private bool _ambiguitiesResolved;
		/// <summary>
		/// This and the five flags below are set only from status bits in SetFrom; Zero leaves them
		/// alone.
		/// </summary>
		public bool ambiguitiesResolved { get { return _ambiguitiesResolved; } set { _ambiguitiesResolved = value; } }
		private bool _bestSolution;
		public bool bestSolution { get { return _bestSolution; } set { _bestSolution = value; } }
		private bool _fTest;
		public bool fTest { get { return _fTest; } set { _fTest = value; } }
		private bool _wTest;
		public bool wTest { get { return _wTest; } set { _wTest = value; } }
		private bool _velAvail;
		public bool velAvail { get { return _velAvail; } set { _velAvail = value; } }
		private bool _hdgAvail;
		public bool hdgAvail { get { return _hdgAvail; } set { _hdgAvail = value; } }

		/// <summary>
		/// A value type whose copies share one prns list, which is why PRNs added through a copy
		/// show up in the stored entry.
		/// </summary>
		public struct constellation
		{
			public LorlerixSystemType system;
			public uint set1;
			public uint set2;
			public List<string> prns;

			public void reset()
			{
				set1 = 0;
				set2 = 0;
				prns = new List<string>();
			}

			/// <summary>
			/// Reads the system and the two masks in that order. reset runs first, so a failed read
			/// returns false with zero masks and an empty prns list.
			/// </summary>
			public bool SetFrom(OrderedBinaryReader reader)
			{
				reset();

				try
				{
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
	}
}
