/*
 * Decodes a GLONASS almanac message into one record per satellite and turns those records into an
 * almanac set. SetFrom reads a record count, then fills one SV per record through
 * sGloAlmSV.SetFrom, which reads the fields in their fixed wire order. GetGlonassAlmanac walks the
 * stored records with the shared cursor idx and hands each one to Extract, which copies it into an
 * AlmanacGlonassSV and advances the cursor. Zero clears the records and the cursor, and SetFrom
 * calls it before parsing and again after any failure.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;


namespace Lorlerix.Device.VeltaVel
{
	public class GloAlmanac : GPSInfo, IWelterexInfo
	{
		public static string Type = "GloAlm";
		public static int Ident = 718;
		public static Message Query = new Message( Type, true );

		private uint tow;
		private ushort wnc;
		private uint rec;
		private bool isValid;
		private List<SV> sv;
		private IAlmanacGlonassSVSet svs;

		public enum eHealth
		{
			GOOD = 0,
			BAD = 1
		}

		public enum eSatType
		{
			GLO_SAT = 0,
			GLO_SAT_M = 1,
			GLO_SAT_K = 2
		}

		public struct sGloAlmSV
		{
			public uint wnc;
			public uint tow;
			public Slot slot;
			public sbyte freq;
			public eSatType satType;
			public eHealth health;
			public double tLambdaN;
			public double lambdaN;
			public double deltaI;
			public double ecc;
			public double argPerig;
			public double deltaT;
			public double deltaTD;
			public double tau;

			public GPSTime toi;			// GPSTime

			public void Reset()
			{
				wnc = 0;
				tow = 0;
				slot = Slot.Null;
				freq = 0;
				satType = eSatType.GLO_SAT;
				health = eHealth.BAD;
				tLambdaN = 0.0;
				lambdaN = 0.0;
				deltaI = 0.0;
				ecc = 0.0;
				argPerig = 0.0;
				deltaT = 0.0;
				deltaTD = 0.0;
				tau = 0.0;
			}

			/// <summary>
			/// Fields are read in wire order, so moving or resizing one read shifts every later
			/// field. A read failure returns false with the values Reset gave and without building
			/// toi.
			/// </summary>
			public bool SetFrom( OrderedBinaryReader reader )
			{
				Reset();
				try
				{
					wnc = reader.ReadULong();
					tow = reader.ReadULong();
					slot.Set( reader.ReadByte() );
					freq = reader.ReadSByte();
					satType = (eSatType)reader.ReadByte();
					health = (eHealth)reader.ReadByte();
					tLambdaN = reader.ReadDouble();
					lambdaN = reader.ReadDouble();
					deltaI = reader.ReadDouble();
					ecc = reader.ReadDouble();
					argPerig = reader.ReadDouble();
					deltaT = reader.ReadDouble();
					deltaTD = reader.ReadDouble();
					tau = reader.ReadDouble();
				}
				catch ( System.Exception )
				{
					return false;
				}
				// tow is scaled by 0.001, so a tow of 3600500 gives 3600.5 seconds into week wnc.
				toi = new GPSTime( (int)wnc, (double)tow * 0.001 );
				return true;
			}
		}

		public class SV
		{
			public sGloAlmSV local;


			public SV()
			{
			}

			public virtual bool SetFrom( OrderedBinaryReader reader )
			{
				try
				{
					// local is a field, so this call fills it in place, not a copy of the struct.
					if ( !local.SetFrom( reader ) )
						return false;
				}
				catch ( System.Exception )
				{
					return false;
				}
				return true;
			}
		}


		public GloAlmanac() : base( Ident, Type, Type )
		{
			sv = new List<SV>();
			Zero();
		}

		public void Zero()
		{
			isValid = false;
			sv.Clear();
			idx = 0;
		}

		public virtual bool SetFrom( Message message )
		{
			Zero();
			// Query messages and messages of another type are rejected before any bytes are read.
			if ( message.IsQuery )
				return false;
			if ( message.GetType() != Type )
				return false;
			bool isSet = true;

			try
			{
				OrderedBinaryReader reader = message.Reader;

				When = message.When;

				rec = reader.ReadULong();
				for ( uint i=0; i < rec; i++ )
				{
					SV v = new SV();
					if ( v.SetFrom( reader ) )
					{
						sv.Add( v );
					}
					else
					{
						// One bad record discards every record already added, so sv never holds a
						// partial almanac.
						Zero();
						return false;
					}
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

		/// <summary>
		/// Cursor for Extract. Each call advances it by one, and Zero and GetGlonassAlmanac reset it.
		/// </summary>
		int idx;

		/// <summary>
		/// Reads the record at idx with no bounds check, so a call after the last record throws
		/// from the list indexer. Angles are converted from radians into SAngle values.
		/// </summary>
		public bool Extract( AlmanacGlonassSV gloSV )
		{
			gloSV.Reset();
			gloSV.ToI = sv[ idx ].local.toi;
			gloSV.Slot = sv[ idx ].local.slot;
			gloSV.Channel = sv[ idx ].local.freq;
			gloSV.Health = (int)sv[ idx ].local.health;
			gloSV.TLambda = sv[ idx ].local.tLambdaN;
			gloSV.Lambda = SAngle.FromRadians( sv[ idx ].local.lambdaN );
			gloSV.Eccent = sv[ idx ].local.ecc;
			gloSV.Perigee = SAngle.FromRadians( sv[ idx ].local.argPerig );
			gloSV.DeltaI = SAngle.FromRadians( sv[ idx ].local.deltaI );
			gloSV.DeltaDrac = sv[ idx ].local.deltaT;
			gloSV.DeltaDracDot = sv[ idx ].local.deltaTD;
			gloSV.TauN = sv[ idx ].local.tau;
			gloSV.DNA = 1299;
			idx++;
			return true;
		}

		/// <summary>
		/// Builds a new set on each call, starting at the first record. The cast requires SVs to
		/// be a List&lt;IAlmanacGlonassSV&gt;.
		/// </summary>
		public IAlmanacGlonassSVSet GetGlonassAlmanac()
		{
			svs = new AlmanacGlonassSVSet();
			// Resetting idx means each Extract in the loop reads the record the foreach has
			// reached.
			idx = 0;
			
			AlmanacGlonassSV gloSV;
			foreach ( SV s in sv )
			{
				gloSV = new AlmanacGlonassSV();
				Extract( gloSV );
				( (List<IAlmanacGlonassSV>)svs.SVs ).Add( gloSV );
			}
			
			return svs;
		}
	}
}
