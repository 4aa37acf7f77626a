/*
 * Decodes a binary quality message that begins with an entry count, followed by a position type
 * and a value for each entry. PosType keeps the last entry's type, and DQI keeps the value paired
 * with a ppp entry. An entry of type none, or a failed read, resets both through Zero and returns
 * false.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;


namespace Lorlerix.Device.VeltaVel
{
	public class GGAQuality : GGAQualInfo, IWelterexInfo
	{
		public static string Type = "GgaQual";
		public static int Ident = 691;

		private uint entries;
		private PosType posType;
		private uint pppDQI;

		public GGAQuality() : base( Type )
		{
			Zero();
		}

		public void Zero()
		{
			posType = PosType.none;
			pppDQI = 0;
		}

		public virtual bool SetFrom( Message message )
		{
			bool isSet = true;
			try { 
				Bytes bytes = message.Data;
				BytesReader bytesReader = new BytesReader( bytes );
				OrderedBinaryReader reader = new OrderedBinaryReader( bytesReader, ByteOrder.PC );

				When = message.When;
				entries = reader.ReadULong();
				for ( int i=0; i < entries; i++ )
				{
					posType = (PosType) reader.ReadULong();
					if ( posType == PosType.none )
						isSet = false;
					// The value is read for every entry, kept or not, so the next entry's type is
					// read from the right offset.
					if ( posType == PosType.ppp )
						pppDQI = reader.ReadULong();
					else
						reader.ReadULong();
				}
			}
			catch ( System.Exception )
			{
				isSet = false;
			}
			if ( !isSet )
				Zero();
			return isSet;
		}

		public PosType PosType
		{
			get
			{
				return posType;
			}
		}

		public uint DQI
		{
			get
			{
				return pppDQI;
			}
		}

	}
}
