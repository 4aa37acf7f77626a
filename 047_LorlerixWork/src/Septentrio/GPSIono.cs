/*
 * Decodes a GPS ionosphere message into a time of issue and four alpha and four beta coefficients,
 * and passes them on as an IXMETRA.GNSS.GPSIono object. SetFrom reads the message bytes in order
 * into the properties. Extract or GetIono later copies those properties out, so SetFrom has to run
 * first for the copy to carry decoded values. A sentinel time or a failed read clears every field
 * through Zero.
 */
#region using

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

#endregion

namespace Lorlerix.Work.Septentrio
{
	//.....s....1....s....2....s....3....s....4....s....5....s....6....s....7....s....8....s....9....s....0....s....1....s....2.....

	/// <summary>
	/// GPS ionosphere
	/// </summary>

	public class GPSIono: GPSInfo, ISeptentrioInfo
	{
		public static readonly string Type = "GPSIon";
		public static readonly int Ident = 5893;
		public GPSIono() : base(Type) { }
		public static readonly Message Query = new Message(Type,true);
		private GPSTime toi;
		private double alpha0;
		private double alpha1;
		private double alpha2;
		private double alpha3;
		private double beta0;
		private double beta1;
		private double beta2;
		private double beta3;
		/// <summary>
		/// Resets the time of issue and all eight coefficients; When, which SetFrom takes from the
		/// message, is not cleared.
		/// </summary>
		public void Zero()
		{
			TOI = GPSTime.Zero;
			Alpha0 = 0;
			Alpha1 = 0;
			Alpha2 = 0;
			Alpha3 = 0;
			Beta0 = 0;
			Beta1 = 0;
			Beta2 = 0;
			Beta3 = 0;
		}
		[
		return: MarshalAs(UnmanagedType.U1)
		]
		public virtual bool SetFrom(Message message)
		{
			// ok only turns false on a sentinel time or an exception; reading carries on after a
			// sentinel, and the check at the end then clears everything.
			bool ok = true;
			try
			{
				ushort wnc;
				uint tow;
				using(OrderedBinaryReader reader = new OrderedBinaryReader(new BytesReader(message.Data),ByteOrder.PC))
				{
					When = message.When;
					tow = reader.ReadULong();
					// A tow of uint.MaxValue or a wnc of ushort.MaxValue is treated as invalid:
					// the remaining bytes are still decoded, but Zero then wipes them.
					if(tow == uint.MaxValue) ok = false;
					wnc = reader.ReadUShort();
					if(wnc == ushort.MaxValue) ok = false;
					// tow is scaled by 0.001 before the time is built, so tow = 345600000 becomes
					// 345600.0 in week wnc.
					GPSTime gpsToI = new GPSTime(wnc,tow*0.001);
					TOI = gpsToI;
					// These two bytes are read ahead of the coefficients to keep the reader
					// aligned with them; their values are not stored.
					byte a0,b0;
					a0 = reader.ReadByte();
					b0 = reader.ReadByte();
					ValidFloat alpha0 = new ValidFloat(reader.ReadSingle());
					ValidFloat alpha1 = new ValidFloat(reader.ReadSingle());
					ValidFloat alpha2 = new ValidFloat(reader.ReadSingle());
					ValidFloat alpha3 = new ValidFloat(reader.ReadSingle());
					ValidFloat beta0 = new ValidFloat(reader.ReadSingle());
					ValidFloat beta1 = new ValidFloat(reader.ReadSingle());
					ValidFloat beta2 = new ValidFloat(reader.ReadSingle());
					ValidFloat beta3 = new ValidFloat(reader.ReadSingle());
					Alpha0 = alpha0;
					Alpha1 = alpha1;
					Alpha2 = alpha2;
					Alpha3 = alpha3;
					Beta0 = beta0;
					Beta1 = beta1;
					Beta2 = beta2;
					Beta3 = beta3;
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				ok = false;
			}
			if(!ok) Zero();
			return ok;
		}
		[
		return: MarshalAs(UnmanagedType.U1)
		]
		public bool Extract(IXMETRA.GNSS.GPSIono almIono)
		{
			GPSTime gpsToI = TOI;
			almIono.ToI = gpsToI;
			almIono.Alpha0 = Alpha0;
			almIono.Alpha1 = Alpha1;
			almIono.Alpha2 = Alpha2;
			almIono.Alpha3 = Alpha3;
			almIono.Beta0 = Beta0;
			almIono.Beta1 = Beta1;
			almIono.Beta2 = Beta2;
			almIono.Beta3 = Beta3;
			return true;
		}
		/// <summary>
		/// Because Extract always returns true, this returns a new populated object and never null.
		/// </summary>
		public IXMETRA.GNSS.GPSIono GetIono()
		{
			IXMETRA.GNSS.GPSIono iono = new IXMETRA.GNSS.GPSIono();
			if(Extract(iono)) return iono;
			return null;
		}
		public GPSTime TOI
		{
			get { return toi; }
			set { toi = value; }
		}
		public double Alpha0
		{
			get { return alpha0; }
			set { alpha0 = value; }
		}
		public double Alpha1
		{
			get { return alpha1; }
			set { alpha1 = value; }
		}
		public double Alpha2
		{
			get { return alpha2; }
			set { alpha2 = value; }
		}
		public double Alpha3
		{
			get { return alpha3; }
			set { alpha3 = value; }
		}
		public double Beta0
		{
			get { return beta0; }
			set { beta0 = value; }
		}
		public double Beta1
		{
			get { return beta1; }
			set { beta1 = value; }
		}
		public double Beta2
		{
			get { return beta2; }
			set { beta2 = value; }
		}
		public double Beta3
		{
			get { return beta3; }
			set { beta3 = value; }
		}
	}
}
