/*
 * Decodes a geodetic position covariance message into ten single-precision terms over phi, lambda,
 * h and b, together with the time, mode and error of the fix. It follows the same steps as the
 * Cartesian covariance decoder: reset, reject queries and other types, read each field in wire
 * order from message.Reader, and zero everything when any field holds its not-available value or a
 * read throws. The properties return the stored terms and decode the mode byte.
 */
using System;
using Lorlerix.API;
using OrderedBinaryReader = IXMETRA.IO.OrderedBinaryReader;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	/// <summary>
	/// Summary description for PosCovGeodetic.
	/// </summary>
	public class PosCovGeodetic : GPSPositionInfo, ISeptentrioInfo
	{
		public static string Type = "PosCovGeodetic";
		public static Int32 Ident = 5906;
		
		public PosCovGeodetic()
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
		private TypeHolder<Single> cov_phi;
		private TypeHolder<Single> cov_lambda;
		private TypeHolder<Single> cov_h;
		private TypeHolder<Single> cov_b;
		private TypeHolder<Single> cov_phiLambda;
		private TypeHolder<Single> cov_phiH;
		private TypeHolder<Single> cov_phiB;
		private TypeHolder<Single> cov_lambdaH;
		private TypeHolder<Single> cov_lambdaB;
		private TypeHolder<Single> cov_hB;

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
			cov_phi = 0f;
			cov_lambda = 0f;
			cov_h = 0f;
			cov_b = 0f;
			cov_phiLambda = 0f;
			cov_phiH = 0f;
			cov_phiB = 0f;
			cov_lambdaH = 0f;
			cov_lambdaB = 0f;
			cov_hB = 0f;
		}
		
		public virtual bool SetFrom(Message message)
		{
			Zero();
			
			if (message.IsQuery)
				return false;
			
			if (message.GetType() != PosCovGeodetic.Type)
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
				error = r.ReadByte();
				// A term equal to -2.0E+10f marks the message invalid; each check only clears the
				// flag, so every later field is still read.
				cov_phi = r.ReadSingle();
				if (cov_phi == -2.0E+10f)
					valid = false;
				cov_lambda = r.ReadSingle();
				if (cov_lambda == -2.0E+10f)
					valid = false;
				cov_h = r.ReadSingle();
				if (cov_h == -2.0E+10f)
					valid = false;
				cov_b = r.ReadSingle();
				if (cov_b == -2.0E+10f)
					valid = false;
				cov_phiLambda = r.ReadSingle();
				if (cov_phiLambda == -2.0E+10f)
					valid = false;
				cov_phiH = r.ReadSingle();
				if (cov_phiH == -2.0E+10f)
					valid = false;
				cov_phiB = r.ReadSingle();
				if (cov_phiB == -2.0E+10f)
					valid = false;
				cov_lambdaH = r.ReadSingle();
				if (cov_lambdaH == -2.0E+10f)
					valid = false;
				cov_lambdaB = r.ReadSingle();
				if (cov_lambdaB == -2.0E+10f)
					valid = false;
				cov_hB = r.ReadSingle();
				if (cov_hB == -2.0E+10f)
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

		/// <summary>
		/// Tow counts milliseconds, so a raw 345600000 reads as 345600.0 seconds.
		/// </summary>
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
		public TypeHolder<Single> Phi { get { return cov_phi; } }
		public TypeHolder<Single> Lambda { get { return cov_lambda; } }
		public TypeHolder<Single> H { get { return cov_h; } }
		public TypeHolder<Single> B { get { return cov_b; } }
		public TypeHolder<Single> PhiLambda { get { return cov_phiLambda; } }
		public TypeHolder<Single> PhiH { get { return cov_phiH; } }
		public TypeHolder<Single> PhiB { get { return cov_phiB; } }
		public TypeHolder<Single> LambdaH { get { return cov_lambdaH; } }
		public TypeHolder<Single> LambdaB { get { return cov_lambdaB; } }
		public TypeHolder<Single> HB { get { return cov_hB; } }
		
		#endregion
	}
}
