/*
 * Reads an end-of-epoch marker carrying only a time of week and a week number. SetFrom clears both
 * and rejects queries and other types. It reads them through the message's own reader; a read
 * failure zeroes them and returns false.
 */
using System;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
	public class EndOfPVT: GPSPositionInfo , INovatelInfo
	{
		#region Public Methods

		public static string Type = "EndOfPVT";
		public static int    Ident = 5921;

		public const double TowScaleFactor = 0.001;

		
		#endregion

		#region private Members

		private uint tow;
		private ushort wnc;
		
		#endregion
		
		#region ctor

		public EndOfPVT():base(Type)
		{
			Zero(); 
		}

		public void Zero( )
		{
            tow = 0;
            wnc = 0;
		}

		#endregion
		#region Public Methods
		
		/// <summary>
		/// Initialise from a message
		/// </summary>
		public virtual bool SetFrom(Message message)
		{
			Zero();
			if (message.IsQuery)				return false;
			if (message.GetType() != Type)		return false;
			bool  ok  = true;
			
			try
			{
				// Unlike the other info classes, it does not wrap message.Data in a new reader but
				// takes message.Reader directly.
				OrderedBinaryReader reader=message.Reader ;
				When = message.When ;
				int		offset  = 0 ;
                tow = reader.ReadULong();
                offset += 4;
                wnc = reader.ReadUShort();
                offset += 2;
			}
			catch( Exception err )
			{
				ok = false ;
			}
			if ( ok == false ) Zero() ;
			return ok ;
		}
		#endregion

        #region Public Properties

        public double ToW
		{
			// Raw tow times 0.001: 3,600,500 gives 3,600.5.
			get{return TowScaleFactor*tow;}
		}
		public ushort WNc
		{
			get{return wnc;}
		}
		#endregion
	}
}
