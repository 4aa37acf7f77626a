/*
 * Decodes a single GLONASS ephemeris message of fixed layout, read in PC byte order, and turns it
 * into a GlonassEphemeride. SetFrom rejects queries and other message types, then reads every
 * field in wire order. GetEphemeride maps the stored fields onto the status, position and clock
 * parts of the ephemeris. GetGlonassEphemeride wraps that call and returns null when it fails. Any
 * failure in SetFrom resets every field through Zero.
 */
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;


namespace Lorlerix.Device.VeltaVel
{
	public class GloEphem : GPSInfo, IWelterexInfo
	{
		public static string Type = "GloEphem";
		public static int Ident = 723;
		public static Message Query = new Message( Type, true );

		private uint tow;
		private ushort wnc;
		private byte SVID;
		private byte FreqNr;
		private TypeHolder<double> X, Y, Z;
		private TypeHolder<float> Dx, Dy, Dz, Ddx, Ddy, Ddz;
		private TypeHolder<float> gamma, tau, dtau;
		private uint t_oe;
		private ushort WN_toe;
		private byte P1, P2, E, B;
		private ushort tb;
		private byte M, P, l, P4;
		private ushort N_T, F_T;

		public GloEphem() : base( Ident, Type, Type )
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
			Dx = 0;
			Dy = 0;
			Dz = 0;
			Ddx = 0;
			Ddy = 0;
			Ddz = 0;
			gamma = 0;
			tau = 0;
			dtau = 0;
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

				tow = reader.ReadULong();
				// An all-ones tow or wnc marks the time as unknown. Reading goes on, but Zero then
				// discards the result and SetFrom returns false.
				if ( tow == 0xFFFFFFFF )
					isSet = false; // unknown
				wnc = reader.ReadUShort();
				if ( wnc == 0xFFFF )
					isSet = false; // unknown
				SVID = reader.ReadByte();
				FreqNr = reader.ReadByte();
				X = reader.ReadDouble();
				Y = reader.ReadDouble();
				Z = reader.ReadDouble();
				Dx = reader.ReadSingle();
				Dy = reader.ReadSingle();
				Dz = reader.ReadSingle();
				Ddx = reader.ReadSingle();
				Ddy = reader.ReadSingle();
				Ddz = reader.ReadSingle();
				gamma = reader.ReadSingle();
				tau = reader.ReadSingle();
				dtau = reader.ReadSingle();
				t_oe = reader.ReadULong();
				WN_toe = reader.ReadUShort();
				P1 = reader.ReadByte();
				P2 = reader.ReadByte();
				E = reader.ReadByte();
				B = reader.ReadByte();
				tb = reader.ReadUShort();
				M = reader.ReadByte();
				P = reader.ReadByte();
				l = reader.ReadByte();
				P4 = reader.ReadByte();
				N_T = reader.ReadUShort();
				F_T = reader.ReadUShort();
			}
			catch ( System.Exception )
			{
				isSet = false;
			}
			if ( !isSet )
				Zero();
			return isSet;
		}

		public bool GetEphemeride( GlonassEphemeride ephem )
		{
			ephem.SetToDefault();

			// The slot is SVID less 37, so SVID 38 maps to slot 1.
			ephem.SetSlot( new Slot( SVID - 37 ) );

			// tow is scaled by 0.001, so 5000 becomes 5.0 seconds of week wnc. Tk below is taken
			// from this time's time of day.
			GPSTime gpsTime = new GPSTime( wnc, 0.001 * tow );
			ephem.SetGPSTime( gpsTime );

			GlonassStatus status = new GlonassStatus();
			// FreqNr is offset by 8, so a FreqNr of 8 gives channel 0.
			status.Channel = FreqNr - 8;
			status.BN = B;
			status.P1 = P1;
			status.P2 = P2;
			ephem.SetStatus( status );

			GlonassPosn posn = new GlonassPosn();
			posn.DayNo = N_T;
			posn.Tk = gpsTime.TimeOfDay.Seconds;
			// tb is scaled by 60, so a tb of 15 gives a Tb of 900.
			posn.Tb = 1.0 * tb * 60.0;
			posn.Position = new ECEF( X, Y, Z );
			posn.Velocity = new ECEF( Dx, Dy, Dz );
			posn.Acceleration = new ECEF( Ddx, Ddy, Ddz );
			posn.En = E;
			ephem.SetPosn( posn );

			GlonassClock clock = new GlonassClock();
			clock.Gamma = 1.0 * gamma;
			clock.Tau = 1.0 * tau;
			ephem.SetClock( clock );

			// The ephemeris is filled completely before this check, but a day number of 0 still
			// reports failure, which GetGlonassEphemeride turns into null.
			if ( posn.DayNo == 0 )
				return false;

			return true;
		}

		public IGlonassEphemeride GetGlonassEphemeride()
		{
			GlonassEphemeride ephem = new GlonassEphemeride();
			bool success = GetEphemeride( ephem );
			if ( success )
				return ephem;
			else
				return null;
		}
	}
}
