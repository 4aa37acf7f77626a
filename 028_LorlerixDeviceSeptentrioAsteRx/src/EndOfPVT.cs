/*
 * Decodes an end-of-PVT message into a GPS week number and a time of week, following the same
 * reset, type check and read-then-validate steps as the other decoders here.
 */
using System;
using OrderedBinaryReader = IXMETRA.IO.OrderedBinaryReader;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	public class EndOfPVT : Lorlerix.API.GPSPositionInfo, ISeptentrioInfo
	{
		public static string Type = "EndOfPVT";
		public static Int32 Ident = 5921;
		
		public EndOfPVT()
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
		
		#endregion

		#region Implementation
			
		public void Zero()
		{
			tow = 0;
			wnc = 0; ;
		}
		
		/// <summary>
		/// Clears state, rejects queries and other message types, then reads the 32-bit tow and
		/// 16-bit wnc from message.Reader; any read exception makes it return false with both
		/// fields zero.
		/// </summary>
		public virtual bool SetFrom(Message message)
		{
			Zero();
			
			if (message.IsQuery)
				return false;
			
			if (message.GetType() != EndOfPVT.Type)
				return false;
			
			bool valid = true;
			
			try
			{
				OrderedBinaryReader r = message.Reader;
				this.When = message.When;
				
				tow = r.ReadULong();
				wnc = r.ReadUShort();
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
		
		#endregion
	}
}
