/*
 * Decodes a Cartesian position-velocity-time message and turns it into a Position. SetFrom resets
 * all fields, checks the message, then reads each field in wire order from message.Data, clearing
 * a validity flag whenever a field holds its not-available value; an invalid result is zeroed.
 * GetPosition reads the stored fields to convert the earth-centred coordinates to WGS84 geographic
 * ones, attach the geoid separation and UTC time, and map the receiver mode into a FixInfo. The
 * access properties scale or mask the raw values on each read.
 */
using System;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using OrderedBinaryReader = IXMETRA.IO.OrderedBinaryReader;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	/// <summary>
	/// Summary description for PVTCartesian.
	/// </summary>
	public class PVTCartesian : GPSPositionInfo, ISeptentrioInfo
	{
		public static string Type = "PVTCartesian";
		public static Int32 Ident = 4006;
		
		public PVTCartesian()
			: base(Type)
		{
			Zero();
		}
			
		#region Base constants

		/// <summary>
		/// Tow is stored in milliseconds, so multiplying by 1e-3 gives seconds: a raw 345600000
		/// becomes 345600.0.
		/// </summary>
		public const double TowScaleFactor = 1e-3;
		
		#endregion

		#region Storage

		private UInt32 tow;
		private UInt16 wnc;
		/// <summary>
		/// Raw mode byte: the low bits give the PVTMode and bit 7 the solution type, split apart by
		/// Mode and SolutionType.
		/// </summary>
		private Byte mode;
		private Byte error;
		private TypeHolder<double> x;
		private TypeHolder<double> y;
		private TypeHolder<double> z;
		private TypeHolder<Single> undulation;
		private TypeHolder<Single> vX;
		private TypeHolder<Single> vY;
		private TypeHolder<Single> vZ;
		private TypeHolder<Single> cog;
		private TypeHolder<double> rxClockBias;
		private TypeHolder<Single> rxClockDrift;
		private Byte timeSystem;
		private Byte datum;
		private Byte nrSV;
		private Byte waCorrInfo;
		private UInt16 referenceID;
		private UInt16 meanCorrAge;
		private UInt32 signalInfo;
		private Byte alertFlag;
		private Byte nrBases;
		
		#endregion

		#region Implementation
			
		/// <summary>
		/// SetFrom calls this before decoding and again when the result is invalid.
		/// </summary>
		public void Zero()
		{
			tow = 0;
			wnc = 0;
			mode = 0;
			error = 0;
			x.Reset();
			y.Reset();
			z.Reset();
			undulation.Reset();
			vX.Reset();
			vY.Reset();
			vZ.Reset();
			cog.Reset();
			rxClockBias.Reset();
			rxClockDrift.Reset();
			timeSystem = 0;
			datum = 0;
			nrSV = 0;
			waCorrInfo = 0;
			referenceID = 0;
			meanCorrAge = 0;
			signalInfo = 0;
			alertFlag = 0;
			nrBases = 0;
		}
		
		public virtual bool SetFrom(Message message)
		{
			Zero();
			
			if (message.IsQuery)
				return false;
			
			if (message.GetType() != PVTCartesian.Type)
				return false;
			
			bool valid = true;
			
			try
			{
				Bytes data = message.Data;
				BytesReader buffer = new BytesReader(data);
				// Builds its own reader over message.Data in PC byte order instead of using
				// message.Reader.
				OrderedBinaryReader r = new OrderedBinaryReader(buffer, IXMETRA.ByteOrder.PC);
				this.When = message.When;
				
				tow = r.ReadULong();
				// An all-ones tow or wnc marks the message invalid, but reading carries on so
				// later fields are still consumed in order.
				if (tow == 0xFFFFFFFF)
					valid = false;
				wnc = r.ReadUShort();
				if (wnc == 0xFFFF)
					valid = false;
				mode  = r.ReadByte();
				error = r.ReadByte();
				
				// Any error other than NoError stops decoding at once; returning inside the try
				// skips the final Zero, so tow, wnc, mode and error keep the values just read and
				// Error still reports the code.
				if (error != (byte)PVTError.NoError)
				{
					valid = false;
					return valid;
				}

				x = r.ReadDouble();
				if (!x.IsValid)
					valid = false;
				y = r.ReadDouble();
				if (!y.IsValid)
					valid = false;
				z = r.ReadDouble();
				if (!z.IsValid)
					valid = false;
				undulation = r.ReadSingle();
				if (!undulation.IsValid)
					valid = false;
				vX = r.ReadSingle();
				if (!vX.IsValid)
					valid = false;
				vY = r.ReadSingle();
				if (!vY.IsValid)
					valid = false;
				vZ = r.ReadSingle();
				if (!vZ.IsValid)
					valid = false;
				cog = r.ReadSingle();
				rxClockBias = r.ReadDouble();
				if (!rxClockBias.IsValid)
					valid = false;
				rxClockDrift = r.ReadSingle();
				if (!rxClockDrift.IsValid)
					valid = false;
				// For these byte fields 0xFF marks the message invalid.
				timeSystem = r.ReadByte();
				if (timeSystem == 0xFF)
					valid = false;
				datum = r.ReadByte();
				if (datum == 0xFF)
					valid = false;
				nrSV = r.ReadByte();
				if (nrSV == 0xFF)
					valid = false;
				waCorrInfo = r.ReadByte();
				referenceID = r.ReadUShort();
				meanCorrAge = r.ReadUShort();
				signalInfo = r.ReadULong();
				alertFlag = r.ReadByte();
				// nrBases is present only when the message version is above zero; for version zero
				// it stays at the zero set by Zero.
				if (message.Version > 0)
					nrBases = r.ReadByte();
			}
			catch (Exception)
			{
				valid = false;
			}
			
			if (!valid)
				Zero();
			
			return valid;
		}		
		
		/// <summary>
		/// Get the Position object form this response, or null if no valid position can be generated
		/// </summary>
		public Position GetPosition()
		{
			Position position = new Position();

			if (this.Error != PVTError.NoError)
				return null;
				
			// The stored x, y, z are earth-centred coordinates, converted here to geographic
			// coordinates on the WGS84 spheroid.
			Spheroid wgs84 = Spheroid.WGS84;
			Geog resGeog = new Geog();
			ECEF posECEF = new ECEF((double)x, (double)y, (double)z);
			wgs84.ECEFToGeog(posECEF, resGeog);
			position.Geog = resGeog;
			
			//We want the geoid separation differently from the way the device gives it to us.
			GeoidSeparation geoidSeparation = new GeoidSeparation();
			// Undulation is passed on as the geoid separation, tagged with the EGM96 model.
			geoidSeparation.Set((double)undulation, GeoidModel.EGM96);
			position.GeoidSeparation = geoidSeparation;
				
			// Week number plus tow in seconds gives a GPS time whose UTC value is shared by the
			// position and the fix.
			GPSTime gpsTime = new GPSTime(wnc, PVTCartesian.TowScaleFactor * tow);
			System.DateTime utc = gpsTime.UTC;
			position.UTCTime = utc;
			
			FixInfo fix = new FixInfo();
			fix.IsCurrent = true;
			fix.NmrSV = nrSV;
			// Several receiver modes collapse into one PositionMode: all four RTK variants become
			// RTK, FixedLocation and both precise modes become Precise, and unlisted values become
			// Unknown.
			switch (Mode)
			{
				case PVTMode.NotAvailable:
					fix.Mode = PositionMode.NoPosition;
					break;
				case PVTMode.StandAlone:
					fix.Mode = PositionMode.StandAlone;
					break;
				case PVTMode.Differential:
					fix.Mode = PositionMode.Differential;
					break;
				case PVTMode.SBAS:
					fix.Mode = PositionMode.SBAS;
					break;
				case PVTMode.FixedLocation:
					fix.Mode = PositionMode.Precise;
					break;
				case PVTMode.RTKFixedAmbiguities:
				case PVTMode.RTKFloatAmbiguities:
				case PVTMode.RTKMovingBaseFixed:
				case PVTMode.RTKMovingBaseFloat:
					fix.Mode = PositionMode.RTK;
					break;
				case PVTMode.PreciseFixed:
				case PVTMode.PreciseFloat:
					fix.Mode = PositionMode.Precise;
					break;
				default:
					fix.Mode = PositionMode.Unknown;
					break;
			}
			// Only TwoD and ThreeD set a service; any other solution type leaves fix.Service as
			// FixInfo initialises it.
			switch(SolutionType)
			{
				case PVTSolutionType.TwoD:
					fix.Service = PositionService.PVT2D;
					break;
				case PVTSolutionType.ThreeD:
					fix.Service = PositionService.PVT3D;
					break;
			}

			fix.UTCTime = utc;
			position.FixInfo = fix;
			return position;
		}
		
		#endregion

		#region Access methods

		//Time
		public double ToW { get { return TowScaleFactor * tow; } }
		public UInt16 WNc { get { return wnc; } }
		
		//Fix and error
		public PVTMode Mode { get { return (PVTMode)(mode & 0x0F); } }
		/// <summary>
		/// Bit 7 of mode gives the solution type: mode 0x84 yields Mode 4 and SolutionType 1.
		/// </summary>
		public PVTSolutionType SolutionType { get { return (PVTSolutionType)((mode & 0x80) >> 7); } }
		public PVTError Error { get { return (PVTError)error; } }
		
		//Position
		public double X { get { return x; } }
		public double Y { get { return y; } }
		public double Z { get { return z; } }
		public Single Undulation { get { return undulation; } }
		
		//Velocity
		public Single Vx { get { return vX; } }
		public Single Vy { get { return vY; } }
		public Single Vz { get { return vZ; } }
		public Single COG { get { return cog; } }
		
		//Clock info
		public double RxClockBias { get { return rxClockBias; } }
		public Single RxClockDrift { get { return rxClockDrift; } }
		public PVTTimeSystem TimeSystem { get { return (PVTTimeSystem)timeSystem; } }
		public PVTDatum Datum { get { return (PVTDatum)datum; } }
		
		//Sats
		public Int32 NmrSV { get { return nrSV; } }
		
		//WAAS / DGPS
		public PVTWACorrInfo WACorrInfo { get { return (PVTWACorrInfo)waCorrInfo; } }
		public UInt16 ReferenceID { get { return referenceID; } }
		/// <summary>
		/// Stored in hundredths, so a raw 250 reads as 2.5.
		/// </summary>
		public double MeanCorrAge { get { return 0.01 * meanCorrAge; } }
		public SignalTypeFlag SignalInfo { get { return (SignalTypeFlag)signalInfo; } }
		public PVTAlertFlag AlertFlag { get { return (PVTAlertFlag)alertFlag; } }
		public int NrBases { get { return nrBases; } }
		
		#endregion
		
		public delegate void ResolvePositionService();
	}
}
