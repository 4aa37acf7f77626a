/*
 * Decodes a Cartesian position covariance message into ten single-precision terms over x, y, z and
 * b, together with the time, mode and error of the fix. SetFrom reads each field in wire order
 * from message.Reader, and any field equal to its not-available value, or any read exception,
 * makes the whole result invalid and zeroed. The properties return the stored terms and decode the
 * mode byte.
 */
using System;
using Lorlerix.API;
using OrderedBinaryReader = IXMETRA.IO.OrderedBinaryReader;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	/// <summary>
	/// Summary description for PosCovCartesian.
	/// </summary>
	public class PosCovCartesian : GPSPositionInfo, ISeptentrioInfo
	{
		public static string Type = "PosCovCartesian";
		public static Int32 Ident = 5905;
		
		public PosCovCartesian()
			: base(Type)
		{
			Zero();
		}
			
		#region Base constants

		public const double TowScaleFactor = 1e-3;
		
		#endregion

		#region Storage

		private UInt32 tow;
		private UInt16 wnc;
		private Byte mode;
		private Byte error;
		private TypeHolder<Single> cov_xx;
		private TypeHolder<Single> cov_yy;
		private TypeHolder<Single> cov_zz;
		private TypeHolder<Single> cov_bb;
		private TypeHolder<Single> cov_xy;
		private TypeHolder<Single> cov_xz;
		private TypeHolder<Single> cov_xb;
		private TypeHolder<Single> cov_yz;
		private TypeHolder<Single> cov_yb;
		private TypeHolder<Single> cov_zb;

		#endregion

		#region Implementation
			
		/// <summary>
		/// Sets every field to zero; SetFrom calls it before decoding and again when the result is
		/// invalid, so a rejected message leaves no partial set of terms.
		/// </summary>
		public void Zero()
		{
			tow = 0;
			wnc = 0; ;
			mode = 0;
			error = 0;
			cov_xx = 0f;
			cov_yy = 0f;
			cov_zz = 0f;
			cov_bb = 0f;
			cov_xy = 0f;
			cov_xz = 0f;
			cov_xb = 0f;
			cov_yz = 0f;
			cov_yb = 0f;
			cov_zb = 0f;
		}
		
		public virtual bool SetFrom(Message message)
		{
			Zero();
			
			if (message.IsQuery)
				return false;
			
            if (message.GetType() != PosCovCartesian.Type)
				return false;
			
			bool valid = true;
			
			// The reader and timestamp are taken outside the try, so an exception from them
			// reaches the caller instead of producing a false return.
			OrderedBinaryReader r = message.Reader;
			this.When = message.When;
			try
			{
				tow = r.ReadULong();
				if (tow == 0xFFFFFFFF)
					valid = false;
				wnc = r.ReadUShort();
				if (wnc == 0xFFFF)
					valid = false;
				mode  = r.ReadByte();
				// The error byte is only stored here; callers read it through Error.
				error = r.ReadByte();
				// A term equal to -2.0E+10f marks the message invalid; each check only clears the
				// flag, so every later field is still read.
				cov_xx = r.ReadSingle();
				if (cov_xx == -2.0E+10f)
					valid = false;
				cov_yy = r.ReadSingle();
				if (cov_yy == -2.0E+10f)
					valid = false;
				cov_zz = r.ReadSingle();
				if (cov_zz == -2.0E+10f)
					valid = false;
				cov_bb = r.ReadSingle();
				if (cov_bb == -2.0E+10f)
					valid = false;
				cov_xy = r.ReadSingle();
				if (cov_xy == -2.0E+10f)
					valid = false;
				cov_xz = r.ReadSingle();
				if (cov_xz == -2.0E+10f)
					valid = false;
				cov_xb = r.ReadSingle();
				if (cov_xb == -2.0E+10f)
					valid = false;
				cov_yz = r.ReadSingle();
				if (cov_yz == -2.0E+10f)
					valid = false;
				cov_yb = r.ReadSingle();
				if (cov_yb == -2.0E+10f)
					valid = false;
				cov_zb = r.ReadSingle();
				if (cov_zb == -2.0E+10f)
					valid = false;
			}
			catch (Exception)
			{
				valid = false;
			}
			
			if (!valid)
				Zero();
			
			return valid;
		}		
		
		#endregion

		#region Access methods

		public double ToW { get { return TowScaleFactor * tow; } }
		public UInt16 WNc { get { return wnc; } }
		/// <summary>
		/// Mode keeps the low three bits of mode: mode 0x84 gives Mode 4 and SolutionType 1.
		/// </summary>
		public PVTMode Mode { get { return (PVTMode)(mode & 0x07); } }
		/// <summary>
		/// Bit 7 of mode is the 2D flag.
		/// </summary>
		public PVTSolutionType SolutionType { get { return (PVTSolutionType)((mode & 0x80) >> 7); } }
		public PVTError Error { get { return (PVTError)error; } }
		public TypeHolder<Single> XX { get { return cov_xx; } }
		public TypeHolder<Single> YY { get { return cov_yy; } }
		public TypeHolder<Single> ZZ { get { return cov_zz; } }
		public TypeHolder<Single> BB { get { return cov_bb; } }
		public TypeHolder<Single> XY { get { return cov_xy; } }
		public TypeHolder<Single> XZ { get { return cov_xz; } }
		public TypeHolder<Single> XB { get { return cov_xb; } }
		public TypeHolder<Single> YZ { get { return cov_yz; } }
		public TypeHolder<Single> YB { get { return cov_yb; } }
		public TypeHolder<Single> ZB { get { return cov_zb; } }
		
		#endregion
	}
}
