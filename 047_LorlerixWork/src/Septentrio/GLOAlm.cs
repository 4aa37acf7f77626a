/*
 * Decodes a GLONASS almanac record from a Septentrio message payload into typed properties, then
 * copies those properties into an AlmanacGlonassSV. SetFrom reads the binary fields in a fixed
 * order and converts the time, slot, channel and angles. It falls back to the Zero defaults
 * whenever a sentinel or an exception marks the record as bad. Extract copies whatever the
 * properties hold when it is called, so it gives parsed data only after a successful SetFrom.
 */
using System;
using System.Runtime.InteropServices;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
namespace Lorlerix.Work.Septentrio
{
	// This class contains a GLO Almanac message.
	public class GloAlm : Lorlerix.API.GPSInfo, ISeptentrioInfo
	{
		/// <summary>
		/// Field defaults come from Zero, so a new instance matches a reset one.
		/// </summary>
		public GloAlm() : base(Type)
		{
			Zero();
		}
		
		public static readonly string Type = "GloAlm";
		public static readonly int Ident = 4005;

		public static readonly Message Query = new Message(GloAlm.Type, true);

		// Reset to defaults.
		public void Zero()
		{
			TOI = IXMETRA.GNSS.GPSTime.Zero;
			Slot = IXMETRA.GNSS.Slot.Null;
			Channel = 0;
			Health = 0;
			Dna = 0;
			Lambda = Angle.Zero;
			TLambda = 0.0D;
			Eccent = 0.0D;
			Perigee = Angle.Zero;
			DeltaI = Angle.Zero;
			DeltaDrac = 0.0D;
			DeltaDracDot = 0.0D;
			TauN = 0.0D;
		}

		// Parse a message.
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool SetFrom(Message message)
		{
			OrderedBinaryReader reader = null;
			// Cleared by a sentinel or an exception. Parsing continues after a sentinel so every
			// field is still read, and the final Zero then discards them.
			bool success = true;
			try
			{
				// Retrieve string
				Bytes bytes = message.Data;
				// Convert to Binary
				BytesReader bytesReader = new BytesReader(bytes);
				// Convert to Ordered Binary
				reader = new OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);
				// Information time
				When = message.When;

				// uint.MaxValue marks a time of week that is not available, and ushort.MaxValue
				// below does the same for the week number.
				uint MSec = reader.ReadULong();
				if (MSec == uint.MaxValue)
					success = false;

				ushort WN = reader.ReadUShort();
				if (WN == ushort.MaxValue)
					success = false;

				// Every read advances the reader, so the order and widths here must match the
				// record layout exactly. Dropping or reordering one read shifts all later fields.
				byte svid = reader.ReadByte();
				byte channel = reader.ReadByte();
				ValidFloat ecc = new ValidFloat(reader.ReadSingle());
				uint toa = reader.ReadULong();
				ValidFloat i = new ValidFloat(reader.ReadSingle());
				ValidFloat lambda0 = new ValidFloat(reader.ReadSingle());
				ValidFloat tLambda = new ValidFloat(reader.ReadSingle());
				ValidFloat omg = new ValidFloat(reader.ReadSingle());
				ValidFloat dRac = new ValidFloat(reader.ReadSingle());
				ValidFloat dRacDot = new ValidFloat(reader.ReadSingle());
				ValidFloat tauN = new ValidFloat(reader.ReadSingle());
				byte dayNo = reader.ReadByte();
				byte health = reader.ReadByte();
				ushort svNam = reader.ReadUShort();
				byte g0Value = reader.ReadByte();
				byte clkCorr = reader.ReadByte();

				// Milliseconds become seconds of week: MSec 345600000 with WN 2100 gives week 2100
				// at 345600.0 s.
				GPSTime time = new GPSTime(WN,  MSec * 1.0e-3);
				TOI = time;

				// The received id is offset by 37 to get the slot, so svid 38 becomes slot 1.
				Slot slot = new Slot(svid - 37);
				Slot = slot;
				// Channel is stored minus 8, so a received 8 becomes 0 and 15 becomes 7.
				Channel = channel - 8;
				Health = health;
				Dna = svNam;

				// Lambda, perigee and inclination offset are taken as semicircles and wrapped as
				// SemiCircle before becoming Angle values.
				SemiCircle semi = new SemiCircle((lambda0));
				Lambda = new Angle(semi);
				TLambda = (tLambda);
				Eccent = (ecc);

				semi = new SemiCircle((omg));
				Perigee = new Angle(semi);

				semi = new SemiCircle((i));
				DeltaI = new Angle(semi);

				DeltaDrac = (dRac);
				DeltaDracDot = (dRacDot);
				TauN = (tauN);
			}
			catch(Exception  e)
			{
				// Any exception from reading or converting is written to debug output and turns
				// into a false result.
				System.Diagnostics.Debug.WriteLine(e.Message);
				success = false;
			}
			finally
			{
				// Disposed in finally so the reader is released on success and on failure alike.
				if (reader != null)
					reader.Dispose();
			}
			
			//On failure, reset to default values
			if (success == false)
				Zero();
			return success;
		}

		
		/// <summary>
		/// Get Glonass almanac data from a Septenitrio GLO Alm
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Extract(AlmanacGlonassSV sv)
		{
			// sv is reset first so nothing from an earlier almanac survives in it.
			sv.Reset();

			SAngle temp;
			Slot slot;


			GPSTime t = TOI;
			sv.ToI=t;
			slot  = Slot;
			sv.Slot=slot;
			sv.Channel=Channel;
			sv.Health=Health;
			sv.DNA=Dna;
			// Angle properties are cast to SAngle because the sv fields take that type.
			temp=(SAngle)Lambda;
			sv.Lambda=temp;
			sv.TLambda=TLambda;
			sv.Eccent=Eccent;
			temp=(SAngle)Perigee;
			sv.Perigee=temp;
			temp=(SAngle)DeltaI;
			sv.DeltaI=temp;
			sv.DeltaDrac=DeltaDrac;
			sv.DeltaDracDot=DeltaDracDot;
			sv.TauN=TauN;

			// Returns true in every case, including after a failed SetFrom that left the Zero
			// defaults.
			return true;			
		}

		#region Properties

		public IXMETRA.GNSS.GPSTime TOI
		{
			get
			{
				return m_time;
			}
			set
			{
				m_time = value;
			}
		}

		public IXMETRA.GNSS.Slot Slot
		{
			get
			{
				return m_slot;
			}
			set
			{
				m_slot = value;
			}
		}

		public int Channel
		{
			get
			{
				return m_channel;
			}
			set
			{
				m_channel = value;
			}
		}

		public int Health
		{
			get
			{
				return m_health;
			}
			set
			{
				m_health = value;
			}
		}

		public int Dna
		{
			get
			{
				return m_dna;
			}
			set
			{
				m_dna = value;
			}
		}

		public IXMETRA.Angle Lambda
		{
			get
			{
				return m_lambda;
			}
			set
			{
				m_lambda = value;
			}
		}

		public double TLambda
		{
			get
			{
				return m_tLambda;
			}
			set
			{
				m_tLambda = value;
			}
		}

		public double Eccent
		{
			get
			{
				return m_eccent;
			}
			set
			{
				m_eccent = value;
			}
		}

		public IXMETRA.Angle Perigee
		{
			get
			{
				return m_perigee;
			}
			set
			{
				m_perigee = value;
			}
		}

		public IXMETRA.Angle DeltaI
		{
			get
			{
				return m_deltaI;
			}
			set
			{
				m_deltaI = value;
			}
		}

		public double DeltaDrac
		{
			get
			{
				return m_deltaDrac;
			}
			set
			{
				m_deltaDrac = value;
			}
		}

		public double DeltaDracDot
		{
			get
			{
				return m_deltaDracDot;
			}
			set
			{
				m_deltaDracDot = value;
			}
		}

		public double TauN
		{
			get
			{
				return m_tauN;
			}
			set
			{
				m_tauN = value;
			}
		}
		#endregion

		#region Members

		private IXMETRA.GNSS.GPSTime m_time;
		private IXMETRA.GNSS.Slot m_slot;
		private int m_channel;
		private int m_health;
		private int m_dna;
		private IXMETRA.Angle m_lambda;
		private double m_tLambda;
		private double m_eccent;
		private IXMETRA.Angle m_perigee;
		private IXMETRA.Angle m_deltaI;
		private double m_deltaDrac;
		private double m_deltaDracDot;
		private double m_tauN;

		#endregion

	}
}
