/*
 * Turns one binary position-and-velocity log into typed fields and then into a geographic
 * Position. SetFrom clears the parsed fields through Zero and rejects query messages and messages
 * of another type. It then reads the payload strictly in sequence in PC byte order, taking the GPS
 * week and time of week from the frame header that Decoder already parsed. A read failure, or an
 * X, Y or Z equal to the invalid sentinel, zeroes the object and returns false. GetPosition works
 * only from the stored fields, so it reflects the last SetFrom.
 */
using System;
using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
	public class BestXYZ :GPSPositionInfo, IWelterexInfo
	{
		#region Public Methods

		/// <summary>
		/// Name compared against message.GetType() here and in Decoder.DecodeMessage to choose this
		/// class for a frame.
		/// </summary>
		public static string Type = "BestXYZ";
		public static int    Ident = 241;

		/// <summary>
		/// Converts the header time of week from milliseconds to seconds: 345,600,000 ms times
		/// 0.001 gives 345,600 s, four days into the GPS week.
		/// </summary>
		public const double TowScaleFactor = 0.001;

		public delegate void ResolvePositionService();

		#endregion

		#region private Members

		private SolStatus	solStat; 
		private PosType		posType;
		/// <summary>
		/// TypeHolder wrappers let SetFrom test each coordinate against the shared invalid sentinel
		/// while X, Y and Z still hand out plain doubles through implicit conversion.
		/// </summary>
		private TypeHolder<double> x;
		private TypeHolder<double> y;
		private TypeHolder<double> z;
		private TypeHolder<float> xStdDev;               
		private TypeHolder<float> yStdDev;                  
		private TypeHolder<float> zStdDev;                     
		/// <summary>
		/// GPS week number copied from the frame header, not read from the payload.
		/// </summary>
		private int wnc;
		private TypeHolder<double> tow;
		private SolStatus		vSolStat;   
		private PosType		velType;     
		private TypeHolder<double> vX;              
		private TypeHolder<double> vY;                 
		private TypeHolder<double> vZ;                   
		private TypeHolder<float> vXStdDev;          
		private TypeHolder<float> vYStdDev;              
		private TypeHolder<float> vZStdDev;              
		private uint stnId;                   
		private TypeHolder<float> vLatency;             
		private TypeHolder<float> diffAge;             
		private TypeHolder<float> solAge;              
		/// <summary>
		/// Satellite counts and signal masks are single bytes at the end of the payload; only
		/// satsUsed and gpsGloSigMask are exposed.
		/// </summary>
		private byte		trackedSVs; 	
		private byte		satsUsed;			
		private byte		satsUsedGGL1; 
		private byte		satsUsedMultiSVs;	
		private byte		rsrvd;
		private byte		extSolStat;
		private byte		galBeidSigMask;
		private byte		gpsGloSigMask;

		#endregion
		
		#region ctor

		/// <summary>
		/// Zero runs after the base constructor so a fresh instance reports posType none and no
		/// satellites used.
		/// </summary>
		public BestXYZ():base(Type)
		{
			Zero(); 
		}

		/// <summary>
		/// Besides the constructor, SetFrom calls this as its first step and again on failure, so a
		/// rejected or broken message leaves these defaults.
		/// </summary>
		public void Zero( )
		{
			solStat = SolStatus.unauthorized;                                    
			posType = PosType.none;                                        
			x = 0.0;                                         
			y = 0.0;                                         
			z = 0.0;                                         
			xStdDev = 0;                                
			yStdDev = 0;                                  
			zStdDev = 0;                                          
			vX = 0.0;                                          
			vY = 0.0;                                          
			vZ = 0.0;                                          
			vXStdDev = 0;                               
			vYStdDev = 0;                               
			vZStdDev = 0;                               
			stnId = 0;                                    
			vLatency = 0;                               
			diffAge = 0;                                  
			solAge = 0;                                 
			trackedSVs = 0;                         
			satsUsed = 0;                                 
			satsUsedGGL1 = 0;                           
			satsUsedMultiSVs = 0;                       
			rsrvd = 0;                                     
			extSolStat = 0;                               
			galBeidSigMask = 0; 
			gpsGloSigMask = 0;          
		
		}

		#endregion
		#region Public Methods
		
		/// <summary>
		/// Initialise from a message
		/// </summary>
		public virtual bool SetFrom(Message message)
		{
			// Clearing first means an early false return from either check below leaves defaults
			// rather than values from an earlier message.
			Zero();
			if (message.IsQuery)				return false;
			if (message.GetType() != Type)		return false;
            bool posOK = true;
			try
			{
				Bytes			buffer    = message.Data;
				BytesReader		reader    = new BytesReader(buffer);
				// Every multi-byte field is read in PC byte order, the same order Decoder uses for
				// header fields.
				OrderedBinaryReader reader2=new OrderedBinaryReader(reader,IXMETRA.ByteOrder.PC) ;
				When=message.When;

				solStat = (SolStatus)reader2.ReadULong();
				// Only these two statuses change the outcome: insufficientObs keeps the message
				// accepted, and GetPosition later maps it to NoPosition, while invalidFix rejects
				// it; every other status leaves posOK true.
				if (solStat == SolStatus.insufficientObs)
				{
					posOK = true;
				}
				else if (solStat == SolStatus.invalidFix)
				{
					posOK = false;
				}
				posType = (PosType)reader2.ReadULong();
				x =reader2.ReadDouble();
                // IsValid compares against TypeHolder<double>.Invalid, which Decoder's static
                // constructor sets to -2e+10, so a coordinate read as exactly -2e+10 fails the
                // whole message.
                if (!x.IsValid)
                    posOK = false;
				y =reader2.ReadDouble();
                if (!y.IsValid)
                    posOK = false;
				z =reader2.ReadDouble();
                if (!z.IsValid)
                    posOK = false;
                // Get time from ser header
                wnc = message.wnc;
                // The time is taken from the frame header, not the payload. tow is in
                // milliseconds, as the decoder stores it, and GetPosition scales it by
                // TowScaleFactor. It is kept in a double so values near the end of a week (up to
                // 604,800,000 ms) keep millisecond precision.
                tow = (double)message.tow;
				// From here the reads must keep this exact order and width, because each one
				// advances the reader; adding or dropping a read shifts every later field.
				xStdDev = reader2.ReadSingle();
				yStdDev = reader2.ReadSingle();
				zStdDev = reader2.ReadSingle();
				// The velocity block mirrors the position block: status, type, three doubles and
				// three float deviations.
				vSolStat = (SolStatus)reader2.ReadULong();
				velType = (PosType)reader2.ReadULong();
				vX = reader2.ReadDouble();
				vY = reader2.ReadDouble();
				vZ = reader2.ReadDouble();
				vXStdDev = reader2.ReadSingle();
				vYStdDev = reader2.ReadSingle();
				vZStdDev = reader2.ReadSingle();
				stnId = reader2.ReadULong();
				vLatency = reader2.ReadSingle();
				diffAge = reader2.ReadSingle();
				solAge = reader2.ReadSingle();
				trackedSVs = reader2.ReadByte();
				satsUsed = reader2.ReadByte();
				satsUsedGGL1 = reader2.ReadByte();
				satsUsedMultiSVs = reader2.ReadByte();
				rsrvd = reader2.ReadByte();
				extSolStat = reader2.ReadByte();
				galBeidSigMask = reader2.ReadByte();
				gpsGloSigMask = reader2.ReadByte();
			}
			catch(Exception err)
			{
                // Alas!
				posOK = false;
			}
			// Failure clears everything again, so a partial read never leaves half-filled fields
			// behind.
			if (posOK == false) Zero();
			return posOK;
		}

		public Position GetPosition()
		{
			Position pos= new Position();
            FixInfo info = new FixInfo();
            // Any status other than insufficientObs gets a converted position, including statuses
            // SetFrom did not test.
            if (solStat != SolStatus.insufficientObs)//check solution status
            {
                Spheroid wgs84 = Spheroid.WGS84;
                Geog target = new Geog();
                ECEF source = new ECEF(x, y, z);
                // The ECEF values are converted on the WGS84 spheroid into target, which becomes
                // the geographic part of the position.
                wgs84.ECEFToGeog(source, target);
                pos.Geog = target;
                GeoidSeparation geoidSep = new GeoidSeparation();
                // Week plus seconds: a tow of 86,400,000 ms gives 86,400 s, the start of Monday in
                // GPS time, and the UTC property supplies the DateTime used for both the position
                // and the fix info.
                GPSTime gps = new GPSTime(wnc, TowScaleFactor * tow);
                DateTime chrono = gps.UTC;
                pos.UTCTime = chrono;
                info.NmrSV = satsUsed;
                info.UTCTime = chrono;
            }
            else
            {
                info.Mode = PositionMode.NoPosition;
                info.Service = PositionService.Unknown;
                // Forcing posType to none makes the switch below also choose NoPosition, and the
                // field stays none for any later call.
                posType = PosType.none;
            }
            // Position types fold onto PositionMode: both PPP types give Precise, both integer
            // types give RTK, both float types give Float, and any type not listed gives Unknown.
            switch (posType)
            {
                case PosType.none:
                    info.Mode = PositionMode.NoPosition;
                    break;
                case PosType.single:
                    info.Mode = PositionMode.StandAlone;
                    break;
                case PosType.psrDiff:
                    info.Mode = PositionMode.Differential;
                    break;
                case PosType.waas:
                    info.Mode = PositionMode.SBAS;
                    break;
                case PosType.ppp:
                case PosType.pppConverging:
                    info.Mode = PositionMode.Precise;
                    break;
                case PosType.l1Int:
                case PosType.narrowInt:
                    info.Mode = PositionMode.RTK;
                    break;
                case PosType.l1Float:
                case PosType.narrowFloat:
                    info.Mode = PositionMode.Float;
                    break;
                default:
                    info.Mode = PositionMode.Unknown;
                    break;
            }
            pos.FixInfo = info;
			return pos;
		}
		#endregion

        #region Public Properties

        /// <summary>
        /// The implicit TypeHolder conversion returns the raw double, which is 0 after a failed
        /// SetFrom.
        /// </summary>
        public double X
        {
            get { return x; }
        }
        public double Y
        {
            get { return y; }
        }
        public double Z
        {
            get { return z; }
        }
        public int NmrSV
        {
            get {
            return satsUsed;
            }
        }

        /// <summary>
        /// The raw byte is reinterpreted as the enum without any range check.
        /// </summary>
        public eGpsGloSigMask GpsGloSigMsk
        {
            get { return (eGpsGloSigMask)gpsGloSigMask; }
        }
        #endregion
    }
}
