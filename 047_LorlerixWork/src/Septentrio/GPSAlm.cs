/*
 * Decodes a GPS almanac record for one satellite from a Septentrio message payload and hands it on
 * as an AlmanacGPSSV. SetFrom first resets to the Zero defaults and rejects query messages and
 * messages of another type. It then reads the fields in a fixed order and builds the almanac and
 * information times from the week and time-of-week values it keeps in tow and wnc. Extract and
 * GetGPSAlmanac copy the resulting properties into a library almanac object.
 */
using System;
using System.Runtime.InteropServices;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.Work.Septentrio
{
	// This class contains a GPS Alm message.
	public class GPSAlm : Lorlerix.API.GPSAlmanacSVInfo, ISeptentrioInfo
	{
		public GPSAlm() : base(GPSAlm.Type) 
		{
			Zero();
		}

		public static readonly string Type = "GPSAlm";
		public static readonly int Ident = 5892;
		public static readonly Message Query = new Message(GPSAlm.Type, true);

		// Reset to defaults.
		public void Zero()
		{
			TOI=new IXMETRA.GNSS.GPSTime();
			PRN=IXMETRA.GNSS.PRN.Null;
			TOA=new IXMETRA.GNSS.GPSTime();
			Health=0;
			Eccent=0;
			I0=null;
			OmegaDot=null;
			RootA=0;
			Omega0=null;
			Omega=null;
			M0=null;
			AF0=0;
			AF1=0;
		}

		// Parse a message.
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool SetFrom(Message message)
		{
			OrderedBinaryReader reader = null;
			// Zero runs before the checks, so a rejected message also leaves the object at its
			// defaults.
			Zero();
			if (message.IsQuery)
				return false;
			if (message.GetType() != Type)
				return false;
			try
			{
				Bytes bytes = message.Data;
				BytesReader bytesReader = new BytesReader(bytes);
				reader = new OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);
				When = message.When;

				tow = reader.ReadULong();
				wnc = reader.ReadUShort();
				PRN = new PRN((int)reader.ReadByte());
															// Read only to advance past its byte in the layout.
															byte reserved = reader.ReadByte();
				Eccent = reader.ReadSingle();
				double toaMSec = reader.ReadULong();
				float i0 = reader.ReadSingle();
				// The inclination arrives as an offset, and 0.3 semicircles is added back: i0
				// 0.0089 gives 0.3089 semicircles.
				I0 = new Angle(new SemiCircle(0.3 + i0));
				OmegaDot = new Angle(new SemiCircle(reader.ReadSingle()));
				RootA = (double)reader.ReadSingle();
				Omega0 = new Angle(new SemiCircle(reader.ReadSingle()));
				Omega = new Angle(new SemiCircle(reader.ReadSingle()));
				M0 = new Angle(new SemiCircle(reader.ReadSingle()));
				// AF1 precedes AF0 in the layout, so these two reads must stay in this order.
				AF1 = (double)reader.ReadSingle();
				AF0 = (double)reader.ReadSingle();
				byte weekFlag = reader.ReadByte();
				byte incHealth = reader.ReadByte();
				Health = (int)reader.ReadByte();
									byte svConfig = reader.ReadByte();
				// The almanac week comes from the full week count wnc and the received week byte,
				// combined modulo 256 by ModuloSynchInt.
				int mod = IXMETRA.Number.ModuloSynchInt((int)wnc, (int)weekFlag, 256);
				GPSTime time = new GPSTime(mod, toaMSec);
				TOA = time;
				// The information time uses the full week and tow converted from milliseconds, so
				// tow 86400000 gives 86400.0 s.
				time = new GPSTime((int)wnc, 1.0e-3 * (double)tow);
				TOI = time;
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
				Zero();
				return false;
			}
			finally
			{
				if (reader != null)
					reader.Dispose();
			}
			// A record with no satellite number counts as a failure and is reset, even though
			// every read succeeded.
			if (PRN.IsNull)
			{
				Zero();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Copies every property into sv without resetting it first and always returns true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Extract(AlmanacGPSSV sv)
		{
			
			SAngle temp;
			GPSTime t;

			
			PRN prn = PRN;
			sv.PRN=prn;
			t = TOI;
			sv.ToI=t;
			t = TOA;
			sv.ToA=t;
			sv.Health=Health;
			sv.Eccent=Eccent;
			temp=(SAngle)I0;
			sv.I0=temp;
			temp=(SAngle)OmegaDot;
			sv.OmegaDot=temp;
			sv.RootA=RootA;
			temp=(SAngle)Omega0;
			sv.Omega0=temp;
			temp=(SAngle)Omega;
			sv.Omega=temp;
			temp=(SAngle)M0;
			sv.M0=temp;
			sv.Af0=AF0;
			sv.Af1=AF1;
			
			return true;			
		}

		/// <summary>
		/// Builds a fresh AlmanacGPSSV and fills it through Extract. The null branch is reached
		/// only if Extract returns false.
		/// </summary>
		public IAlmanacGPSSV GetGPSAlmanac()
		{
			IXMETRA.GNSS.AlmanacGPSSV sv = new AlmanacGPSSV();
			if (Extract(sv))
				return sv;
			else
				return null;
		}

		#region Properties
		public IXMETRA.GNSS.GPSTime TOI
		{
			get
			{
				return m_toi;
			}
			set
			{
				m_toi = value;
			}
		}

		public IXMETRA.GNSS.PRN PRN
		{
			get
			{
				return m_prn;
			}
			set
			{
				m_prn = value;
			}
		}

		public IXMETRA.GNSS.GPSTime TOA
		{
			get
			{
				return m_toa;
			}
			set
			{
				m_toa = value;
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

		public IXMETRA.Angle I0
		{
			get
			{
				return m_i0;
			}
			set
			{
				m_i0 = value;
			}
		}

		public IXMETRA.Angle OmegaDot
		{
			get
			{
				return m_omegaDot;
			}
			set
			{
				m_omegaDot = value;
			}
		}

		public double RootA
		{
			get
			{
				return m_rootA;
			}
			set
			{
				m_rootA = value;
			}
		}

		public IXMETRA.Angle Omega0
		{
			get
			{
				return m_omega0;
			}
			set
			{
				m_omega0 = value;
			}
		}

		public IXMETRA.Angle Omega
		{
			get
			{
				return m_omega;
			}
			set
			{
				m_omega = value;
			}
		}

		public IXMETRA.Angle M0
		{
			get
			{
				return m_m0;
			}
			set
			{
				m_m0 = value;
			}
		}

		public double AF0
		{
			get
			{
				return m_af0;
			}
			set
			{
				m_af0 = value;
			}
		}

		public double AF1
		{
			get
			{
				return m_af1;
			}
			set
			{
				m_af1 = value;
			}
		}

		#endregion

		IXMETRA.GNSS.GPSTime m_toi;
		
		IXMETRA.GNSS.PRN m_prn;	
		IXMETRA.GNSS.GPSTime m_toa;
		int m_health;				
		double m_eccent;
		IXMETRA.Angle m_i0;
		IXMETRA.Angle m_omegaDot;
		double m_rootA;		
		IXMETRA.Angle m_omega0;
		IXMETRA.Angle m_omega;
		IXMETRA.Angle m_m0;
		double m_af0;	
		double m_af1;
		/// <summary>
		/// Raw time of week in milliseconds and full week number, kept from SetFrom to build TOI.
		/// </summary>
		uint tow;
		ushort wnc;
	}
}
