/*
 * Decodes a GPS navigation record for one satellite from a Septentrio message payload into raw
 * fields, then converts them into a GPSEphemeride. SetFrom resets through Zero and rejects queries
 * and other message types. It then reads the fields in a fixed order into plain integers and
 * ValidFloat or ValidDouble holders. GetEphemeride turns those raw fields into library times and
 * angles, and refuses when iode2 and iode3 differ.
 */
using System;
using System.Runtime.InteropServices;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.Work.Septentrio
{
	// This class contains a GPS Nav message.
	public class GPSNav : Lorlerix.API.GPSInfo, ISeptentrioInfo
	{
		public GPSNav() : base(Type)
		{
			// The holder objects are created once here and never replaced, since their fields are
			// readonly. Zero only resets them, so it must run after they exist.
			wn = new ShortMixin();
			tgd = new ValidFloat();
			af2 = new ValidFloat();
			af1 = new ValidFloat();
			af0 = new ValidFloat();
			crs = new ValidFloat();
			deltaN = new ValidFloat();
			m0 = new ValidDouble();
			cuc = new ValidFloat();
			e = new ValidDouble();
			cus = new ValidFloat();
			sqrtA = new ValidDouble();
			cic = new ValidFloat();
			omega0 = new ValidDouble();
			cis = new ValidFloat();
			i0 = new ValidDouble();
			crc = new ValidFloat();
			omega = new ValidDouble();
			omegaDot = new ValidFloat();
			iDot = new ValidFloat();
			Zero();
		}
		public static readonly string Type = "GPSNav";
		public static readonly int Ident = 5891;
		public static readonly Message Query = new Message(GPSNav.Type, true);

		// Reset to defaults.
		public void Zero()
		{
			tow = 0;
			wnc = 0;
			prn = 0;
			reserved = 0;
			wn.Reset();
			caOrPonL2 = 0;
			ura = 0;
			health = 0;
			l2DataFlag = 0;
			iodc = 0;
			iode2 = 0;
			iode3 = 0;
			curveFit = 0;
			notUsed = 0;
			tgd.Reset();
			toc = 0;
			af2.Reset();
			af1.Reset();
			af0.Reset();
			crs.Reset();
			deltaN.Reset();
			m0.Reset();
			cuc.Reset();
			e.Reset();
			cus.Reset();
			sqrtA.Reset();
			toe = 0;
			cic.Reset();
			omega0.Reset();
			cis.Reset();
			i0.Reset();
			crc.Reset();
			omega.Reset();
			omegaDot.Reset();
			iDot.Reset();
			wnt_oc = 0;
			wnt_oe = 0;
		}

		// Parse a message.
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool SetFrom(Message message)
		{
			OrderedBinaryReader reader = null;
			// Resetting before the checks means a rejected or failed message leaves every field at
			// its default.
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
				prn = reader.ReadByte();
				reserved = reader.ReadByte();
				// Each holder takes its value through op_Assign. The read order and widths must
				// follow the record layout, since a missing read shifts every later field.
				wn.op_Assign(reader.ReadShort());
				caOrPonL2 = reader.ReadByte();
				ura = reader.ReadByte();
				health = reader.ReadByte();
				l2DataFlag = reader.ReadByte();
				iodc = reader.ReadUShort();
				iode2 = reader.ReadByte();
				iode3 = reader.ReadByte();
				curveFit = reader.ReadByte();
				notUsed = reader.ReadByte();
				tgd.op_Assign(reader.ReadSingle());
				toc = reader.ReadULong();
				af2.op_Assign(reader.ReadSingle());
				af1.op_Assign(reader.ReadSingle());
				af0.op_Assign(reader.ReadSingle());
				crs.op_Assign(reader.ReadSingle());
				deltaN.op_Assign(reader.ReadSingle());
				// m0, e, sqrtA, omega0, i0 and omega are read as doubles; the other orbit and
				// clock terms are read as singles.
				m0.op_Assign(reader.ReadDouble());
				cuc.op_Assign(reader.ReadSingle());
				e.op_Assign(reader.ReadDouble());
				cus.op_Assign(reader.ReadSingle());
				sqrtA.op_Assign(reader.ReadDouble());
				toe = reader.ReadULong();
				cic.op_Assign(reader.ReadSingle());
				omega0.op_Assign(reader.ReadDouble());
				cis.op_Assign(reader.ReadSingle());
				i0.op_Assign(reader.ReadDouble());
				crc.op_Assign(reader.ReadSingle());
				omega.op_Assign(reader.ReadDouble());
				omegaDot.op_Assign(reader.ReadSingle());
				iDot.op_Assign(reader.ReadSingle());
				wnt_oc = reader.ReadUShort();
				wnt_oe = reader.ReadUShort();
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
			return true;
		}

		/// <summary>
		/// Returns null when the iode check in the overload fails, otherwise the filled ephemeris.
		/// </summary>
		public IGPSEphemeride GetEphemeride()
		{						
			IXMETRA.GNSS.GPSEphemeride ephem = new IXMETRA.GNSS.GPSEphemeride();
			if (GetEphemeride(ephem))
				return ephem;
			else
				return null;
						
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetEphemeride(IXMETRA.GNSS.GPSEphemeride ephem)
		{
			// iode2 and iode3 must agree. For example, iode2 45 with iode3 46 returns false before
			// ephem is touched.
			if (iode2 != iode3)
				return false;
			// ToA takes the full week and tow converted from milliseconds, so tow 259200000 gives
			// 259200.0 s.
			ephem.ToA = new GPSTime((int)wnc, 1.0e-3 * (double)tow);
			ephem.PRN = new PRN((int)prn);

			ephem.IODE = (int)iode2;
			// toe here, and toc below, are seconds values placed relative to ToA through
			// GetClosest.
			ephem.ToE = ephem.ToA.GetClosest((double)toe);
							ephem.RootA = (sqrtA);
			ephem.E = (e);
			// m0, omega0, i0, omega, deltaN, omegaDot and iDot are taken as semicircles before the
			// cast to SAngle.
			SAngle semiangle = (SAngle)(new SemiCircle((m0)));
			ephem.M0 = semiangle;
			semiangle = (SAngle)(new SemiCircle((omega0)));
			ephem.Omega0 = semiangle;
			semiangle = (SAngle)(new SemiCircle((i0)));
			ephem.I0 = semiangle;
			semiangle = (SAngle)(new SemiCircle((omega)));
			ephem.Omega = semiangle;
			semiangle = (SAngle)(new SemiCircle((double)(deltaN)));
			ephem.DeltaN = semiangle;
			semiangle = (SAngle)(new SemiCircle((double)(omegaDot)));
			ephem.OmegaDot = semiangle;
			semiangle = (SAngle)(new SemiCircle((double)(iDot)));
			ephem.IDot = semiangle;
			ephem.Crc = (double)(crc);
			ephem.Crs = (double)(crs);	
			// cuc, cus, cic and cis are taken as radians instead of semicircles.
			semiangle = (SAngle)(new Radian((double)(cuc)));
			ephem.Cuc = semiangle;
			semiangle = (SAngle)(new Radian((double)(cus)));
			ephem.Cus = semiangle;
			semiangle = (SAngle)(new Radian((double)(cic)));
			ephem.Cic = semiangle;
			semiangle = (SAngle)(new Radian((double)(cis)));
			ephem.Cis = semiangle;
			ephem.IODC = (int)iodc;
							ephem.ToC = ephem.ToA.GetClosest((double)toc);
							ephem.Tgd = (double)(tgd);
			ephem.Af2 = (double)(af2);
			ephem.Af1 = (double)(af1);
			ephem.Af0 = (double)(af0);
			ephem.URA = (int)ura;
			ephem.Health = (int)health;
			ephem.FitInterval = (int)curveFit;
			ephem.L2Codes = (int)caOrPonL2;
			byte b;
			// Only a flag value of exactly 1 sets HasL2PData; 0 or any other value clears it.
			if (l2DataFlag == 1)
				b = 1;
			else
				b = 0;
			ephem.HasL2PData = b != 0;
			return true;
		}
		#region Members
		uint tow;
		ushort wnc;
		byte prn;
		byte reserved;
		/// <summary>
		/// Week number held in a ShortMixin, whose validity is tested against that class's static
		/// Invalid marker.
		/// </summary>
		readonly ShortMixin wn;
		byte caOrPonL2;
		byte ura;
		byte health;
		byte l2DataFlag;
		ushort iodc;
		byte iode2;
		byte iode3;
		byte curveFit;
		byte notUsed;
		readonly ValidFloat tgd;
		uint toc;
		readonly ValidFloat af2;
		readonly ValidFloat af1;
		readonly ValidFloat af0;
		readonly ValidFloat crs;
		readonly ValidFloat deltaN;
		readonly ValidDouble m0;
		readonly ValidFloat cuc;
		readonly ValidDouble e;
		readonly ValidFloat cus;
		readonly ValidDouble sqrtA;
		uint toe;
		readonly ValidFloat cic;
		readonly ValidDouble omega0;
		readonly ValidFloat cis;
		readonly ValidDouble i0;
		readonly ValidFloat crc;
		readonly ValidDouble omega;
		readonly ValidFloat omegaDot;
		readonly ValidFloat iDot;
		ushort wnt_oc;
		ushort wnt_oe;
		#endregion
	}
}
