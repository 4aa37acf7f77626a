/*
 * Decodes RAIM statistics: an integrity flag, four error limits for position and velocity, and a
 * scaled overall model value, each stamped with GPS week and time of week. SetFrom reads them in
 * wire order from message.Reader and zeroes everything when a field holds its not-available value
 * or a read throws.
 */
using System;
using Lorlerix.API;
using OrderedBinaryReader = IXMETRA.IO.OrderedBinaryReader;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	public class RAIMStatistics : GPSPositionInfo, ISeptentrioInfo
	{
		public static string Type = "RAIMStatistics";
		public static Int32 Ident = 4011;
		
		public RAIMStatistics()
			: base(Type)
		{
			Zero();
		}
			
		#region Base constants

		private const double TowScaleFactor        = 1e-3;
		/// <summary>
		/// OverallModel multiplies the raw 16-bit value by this factor, so a raw 50000 gives 1.0.
		/// </summary>
		private const double OverallModelScaleFactor = 2.0E-05;
		
		#endregion

		#region Storage

		private UInt32 tow;
		private UInt16 wnc;
		
		private Byte integrityFlag;
		private TypeHolder<Single> herlPosition;
		private TypeHolder<Single> verlPosition;
		private TypeHolder<Single> herlVelocity;
		private TypeHolder<Single> verlVelocity;
		private UInt16 overallModel;
		
		#endregion

		#region Implementation
			
		public void Zero()
		{
			tow = 0;
			wnc = 0;
			
			integrityFlag = 0;
			herlPosition = 0f;
			verlPosition = 0f;
			herlVelocity = 0f;
			verlVelocity = 0f;
			overallModel = 0;
		}
		
		public virtual bool SetFrom(Message message)
		{
			Zero();
			
			if (message.IsQuery)
				return false;
			
            if (message.GetType() != RAIMStatistics.Type)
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
				integrityFlag = r.ReadByte();
				// A spare byte sits between the integrity flag and the first limit; reading it
				// keeps the following floats in step with the message layout.
				r.ReadByte();//spare
				herlPosition = r.ReadSingle();
				if (herlPosition == -2.0E+10f)
					valid = false;
				verlPosition = r.ReadSingle();
				if (verlPosition == -2.0E+10f)
					valid = false;
				herlVelocity = r.ReadSingle();
				if (herlVelocity == -2.0E+10f)
					valid = false;
				verlVelocity = r.ReadSingle();
				if (verlVelocity == -2.0E+10f)
					valid = false;
				// 0xFFFF marks the overall model as not available and invalidates the message.
				overallModel = r.ReadUInt16();
				if (overallModel == 0xFFFF)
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

		//Time
		public double ToW { get { return TowScaleFactor * tow; } }
		public UInt16 WNc { get { return wnc; } }
		
		/// <summary>
		/// Integrity casts the raw flag to RAIMIntegrity, while IntegrityFlag returns the same byte
		/// unconverted.
		/// </summary>
		public RAIMIntegrity Integrity { get { return (RAIMIntegrity)integrityFlag; } }
		public byte IntegrityFlag { get { return integrityFlag; } }
		
		public TypeHolder<Single> HERLPosition { get { return herlPosition; } }
		public TypeHolder<Single> VERLPosition { get { return verlPosition; } }
		public TypeHolder<Single> HERLVelocity { get { return herlVelocity; } }
		public TypeHolder<Single> VERLVelocity { get { return verlVelocity; } }
		public double OverallModel { get { return OverallModelScaleFactor * overallModel; } }
		
		#endregion
	}
}
