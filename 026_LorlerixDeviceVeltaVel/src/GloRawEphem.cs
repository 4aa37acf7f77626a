/*
 * Decodes a GLONASS raw navigation message: a header with SVID, frequency number, channel, week
 * and time, then a count of 12-byte records. The first four records are kept as 11-byte strings.
 * parseRawGloEphemData pulls each ephemeris field out of those strings by bit position through
 * GetUnsigned and GetSigned, which build on GetBit, and scales it. GetEphemeride maps the decoded
 * fields onto a GlonassEphemeride, and GetGlonassEphemeride returns null when that mapping fails.
 */
using System;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;


namespace Lorlerix.Device.VeltaVel
{
	public class GloRawEphem : GPSInfo, IWelterexInfo
	{
		public static string Type = "GloRawEphem";
		public static int Ident = 792;
		public static Message Query = new Message( Type, true );

		public static int NmrFrame = 5;

		public class DataString
		{
			/// <summary>
			/// Holds 11 of the 12 bytes of a record, because NmrBytes also counts the last byte,
			/// which SetFrom skips.
			/// </summary>
			private byte[] data = new byte[ NmrBytes - 1 ];

			public DataString()
			{
			}

			public byte this[ int index ]
			{
				get
				{
					return data[ index ];
				}
				set
				{
					data[ index ] = value;
				}
			}

			public static int NmrBytes = 12;
		}

		public GloRawEphem.DataString dbgDataString;

		private int iFrameCount = 0;
		private ushort SVID;
		private ushort FreqNr;
		private uint SigChan;
		private uint tow;
		private uint wnc;
		private uint tow_local;
		private uint wnc_local;
		private uint tk;
		private TypeHolder<double> X, Y, Z;
		private TypeHolder<double> Dx, Dy, Dz, Ddx, Ddy, Ddz;
		private TypeHolder<double> gamma, tau, dtau;
		private uint t_oe;
		private ushort WN_toe;
		private byte P1, P2, P3, P4;
		private TypeHolder<int> E;
		private uint B;
		private uint tb;
		private byte M, P, l;
		private uint N_T, F_T;
		private uint rec;
		private int iFrame;
		private int lastStringID = 0;
		public string dbDataStringIndex = "";
		public int dbgStrNum = 0;
		private byte[] dataString1, dataString2, dataString3, dataString4;

		public GPSTime gpsTime_local;

		public GloRawEphem() : base( Ident, Type, Type )
		{
			Zero();
		}

		public void Zero()
		{
			tow = 0;
			wnc = 0;
			SVID = 0;
			FreqNr = 0;
			X.Reset(); Y.Reset(); Z.Reset();
			Dx = 0.0;
			Dy = 0.0;
			Dz = 0.0;
			Ddx = 0.0;
			Ddy = 0.0;
			Ddz = 0.0;
			gamma = 0.0;
			tau = 0.0;
			dtau = 0.0;
			t_oe = 0;
			WN_toe = 0;
			P1 = 0;
			P2 = 0;
			E = 0;
			B = 0;
			tb = 0;
			M = 0;
			P = 0;
			l = 0;
			P4 = 0;
			N_T = 0;
			F_T = 0;
		}

		public virtual bool SetFrom( Message message )
		{
			Zero();
			if ( message.IsQuery )
				return false;
			if ( message.GetType() != Type )
				return false;
			bool isSet = true;
			try
			{
				Bytes bytes = message.Data;
				BytesReader bytesReader = new BytesReader( bytes );
				OrderedBinaryReader reader = new OrderedBinaryReader( bytesReader, ByteOrder.PC );

				When = message.When;

				SVID = reader.ReadUShort();
				FreqNr = reader.ReadUShort();
				SigChan = reader.ReadULong();
				wnc = reader.ReadULong();
				// A wnc of 0xFFFF or a tow of 0xFFFFFFFF marks the time as unknown. The rest of
				// the message is still read and then discarded.
				if ( wnc == 0xFFFF )
					isSet = false; // unknown
				tow = reader.ReadULong();
				if ( tow == 0xFFFFFFFF )
					isSet = false; // unknown
				rec = reader.ReadULong();
				GloRawEphem.DataString tempDataStr = new GloRawEphem.DataString();
				byte[] dataString = new byte[ 11 ];

				dataString1 = new byte[ 11 ];
				dataString2 = new byte[ 11 ];
				dataString3 = new byte[ 11 ];
				dataString4 = new byte[ 11 ];

				// Only the first 11 bytes of each record are kept. Records 0 to 3 go to
				// dataString1 to dataString4, and any later records are read and dropped. Because
				// dataString is reused on every pass, the copy is what keeps each string separate.
				for ( int frameNum = 0; frameNum < rec; frameNum++ )
				{
					for ( int byteLen = 0; byteLen < GloRawEphem.DataString.NmrBytes; byteLen++ )
					{
						if ( byteLen < GloRawEphem.DataString.NmrBytes - 1 )
						{
							tempDataStr[ byteLen ] = reader.ReadByte();
							dataString[ byteLen ] = tempDataStr[ byteLen ];
						}
						else
							reader.ReadByte();
					}
					if ( frameNum == 0 )
						dataString.CopyTo( dataString1, 0 );
					else if ( frameNum == 1 )
						dataString.CopyTo( dataString2, 0 );
					else if ( frameNum == 2 )
						dataString.CopyTo( dataString3, 0 );
					else if ( frameNum == 3 )
						dataString.CopyTo( dataString4, 0 );
				} // for frameNum
				
				// parse data string

				if ( !parseRawGloEphemData( dataString1, dataString2, dataString3, dataString4 ) )
				{
					isSet = false;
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

		public bool parseRawGloEphemData( byte[] data1, byte[] data2, byte[] data3, byte[] data4 )
		{
			bool found = false;

			try
			{
				// Bn health flag
				this.B = GetUnsigned( data2, 78, 3 );

				// P1, P2, P3, P4
				this.P1 = (byte)GetUnsigned( data1, 77, 2 );
				this.P2 = (byte)GetUnsigned( data2, 77, 1 );
				this.P3 = (byte)GetUnsigned( data3, 80, 1 );
				this.P4 = (byte)GetUnsigned( data4, 34, 1 );

				// calculate tk
				int tempHour = (int)GetUnsigned( data1, 72, 5 );
				int tempMin = (int)GetUnsigned( data1, 66, 6 );
				int tempMin30 = (int)GetUnsigned( data1, 65, 1 ) * 30;
				// Hour bits 72–76, minute bits 66–71, and bit 65 times 30 (0 or 30) as the third
				// argument give tk in seconds.
				TimeOfDay tempTimeOfDay = new TimeOfDay( tempHour, tempMin, tempMin30 );
				this.tk = (uint)tempTimeOfDay.Seconds;

				// Tb
				this.tb = GetUnsigned( data2, 70, 7 ) * 15;

				// X, Y, Z
				X = GetSigned( data1, 9, 27 ) * System.Math.Pow( 2, -11 );
				// Coordinates are 27-bit sign-magnitude values in units of 2^-11, so a magnitude
				// of 2048 with the sign bit set gives -1.0.
				Y = GetSigned( data2, 9, 27 ) * System.Math.Pow( 2, -11 );
				Z = GetSigned( data3, 9, 27 ) * System.Math.Pow( 2, -11 );

				// dx, dy, dz
				Dx = GetSigned( data1, 41, 24 ) * System.Math.Pow( 2, -20 );
				Dy = GetSigned( data2, 41, 24 ) * System.Math.Pow( 2, -20 );
				Dz = GetSigned( data3, 41, 24 ) * System.Math.Pow( 2, -20 );

				// ddx, ddy, ddz
				this.Ddx = GetSigned( data1, 36, 5 ) * System.Math.Pow( 2, -30 );
				this.Ddy = GetSigned( data2, 36, 5 ) * System.Math.Pow( 2, -30 );
				this.Ddz = GetSigned( data3, 36, 5 ) * System.Math.Pow( 2, -30 );

				// En
				E = GetSigned( data4, 49, 5 );

				// Tau, Dtau, Gamma
				tau = GetSigned( data4, 59, 22 ) * System.Math.Pow( 2, -30 );
				dtau = GetSigned( data4, 54, 5 ) * System.Math.Pow( 2, -30 );
				gamma = GetSigned( data3, 69, 11 ) * System.Math.Pow( 2, -40 );

				// Four-Year Interval number
				N_T = GetUnsigned( data4, 16, 11 );

				// satellite type
				this.M = (byte)GetUnsigned( data4, 9, 2 );
			}
			catch ( System.Exception )
			{
				return false;
			}

			found = true;
			return found;
		}

		/// <summary>
		/// Reads a sign-magnitude field. The low length-1 bits are the magnitude, and the bit at
		/// start+length-1 is the sign. With start 9 and length 5, bits 9–12 holding 3 and bit 13
		/// set give -3.
		/// </summary>
		public int GetSigned( byte[] dataString, uint start, uint length )
		{
			uint unsigned = GetUnsigned( dataString, start, length - 1 );
			uint signBit = GetBit( ( (int)start + (int)length - 1 ), dataString );

			int signed = (int)unsigned;
			if ( signBit == 1 )
				signed = -signed;

			return signed;
		}

		/// <summary>
		/// Assembles length bits, with bit start as the least significant and start+length-1 as the
		/// most significant. For start 77 and length 2, bit 78 set and bit 77 clear give 2. A
		/// length of 0 returns 0.
		/// </summary>
		public uint GetUnsigned( byte[] dataString, uint start, uint length )
		{
			uint value = 0;
			int tempLen = (int)length;
			for ( int i = tempLen - 1; i >= 0; i-- )
			{
				value <<= 1;
				value |= GetBit( (int)( start + i ), dataString );
			}

			return value;
		}

		/// <summary>
		/// Bits are numbered from 1 at the least significant bit of the last byte (index 10) back
		/// toward the first byte, so bit i is bit (i-1)%8 of byte 10-(i-1)/8. For example, bit 78
		/// is bit 5 of byte 1, and bit 88 is the top bit of byte 0.
		/// </summary>
		public uint GetBit( int i, byte[] dataString )
		{
			byte byteArrayIndex = (byte)( ( 11 - 1 ) - ( i - 1 ) / 8 );
			int firstOne = ( i - 1 ) % 8;

			byte temp = (byte)( 1 << firstOne );

			return ( ( dataString[ byteArrayIndex ] & temp ) == temp ) ? (uint) 1 : (uint) 0;
		}

		public bool GetEphemeride( GlonassEphemeride ephem )
		{
			ephem.SetToDefault();

			ephem.SetSlot( new Slot( SVID - 37 ) );

			GPSTime gpsTime = new GPSTime( (int)wnc, 0.001 * tow );
			ephem.SetGPSTime( gpsTime );

			GlonassStatus status = new GlonassStatus();
			// This offset is 7, unlike the 8 in GloEphem, so a FreqNr of 8 gives channel 1 here.
			status.Channel = FreqNr - 7;
			status.BN = (int)B;
			status.P1 = (int)P1;
			status.P2 = (int)P2;
			status.P3 = (int)P3;
			status.P4 = (int)P4;
			ephem.SetStatus( status );

			GlonassPosn posn = new GlonassPosn();
			posn.DayNo = (int)N_T;
			posn.Tk = tk;
			// tb was already multiplied by 15 during parsing and is now scaled by 60, so a raw
			// field of 2 gives a Tb of 1800.
			posn.Tb = 1.0 * tb * 60.0;
			posn.Position = new ECEF( X, Y, Z );
			posn.Velocity = new ECEF( Dx, Dy, Dz );
			posn.Acceleration = new ECEF( Ddx, Ddy, Ddz );
			posn.En = E;
			ephem.SetPosn( posn );

			GlonassClock clock = new GlonassClock();
			clock.Gamma = gamma;
			clock.Tau = tau;
			clock.TauSys = 1.000001e6;
			ephem.SetClock( clock );
			// Only a satellite-type field of exactly 1 sets IsM.
			ephem.M.IsM = ( M == 1 );

			// With fewer than four records, dataString4 stays all zero. N_T then decodes as 0, and
			// this returns false even though every part of ephem was set.
			if ( posn.DayNo == 0 )
				return false;

			return true;
		}

		public IGlonassEphemeride GetGlonassEphemeride()
		{
			GlonassEphemeride ephem = new GlonassEphemeride();
			
			bool success = GetEphemeride( ephem );
			if ( success )
			{
				return ephem;
			}
			else
				return null;
		}
	}
}
