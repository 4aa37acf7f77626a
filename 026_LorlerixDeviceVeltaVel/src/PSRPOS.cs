using System;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The PSR position. Novatel specific message.
    /// </summary>
    public class PSRPOS : GPSPositionInfo, IWelterexInfo
    {
        /// <summary>
        /// Function Pointer Delegate
        /// </summary>
        public delegate void ResolvePositionService();

        /// <summary>
        /// Each constant is an ellipsoid semi-major axis in metres. WGS-84 and GRS-80 share
        /// 6378137, so a value does not name a single datum.
        /// </summary>
        public static class eDatumID
        {
            /// <summary>
            /// WGS-84 datum id for solution
            /// </summary>
            public const double World_Geodetic_System_1984 = 6378137;

            /// <summary>
            /// Airy ellipsoid 1830 datum id for solution
            /// </summary>
            public const double Airy_1830 = 6377563.396;

            /// <summary>
            /// Modified Airy ellipsoid datum id for solution
            /// </summary>
            public const double Modified_Airy = 6377340.189;

            /// <summary>
            /// Australian National ellipsoid datum id for solution
            /// </summary>
            public const double Australian_National = 6378160;

            /// <summary>
            /// Bessel 1841 ellipsoid datum id for solution
            /// </summary>
            public const double Bessel_1841 = 6377397.155;

            /// <summary>
            /// Geodetic Reference System 1980 ellipsoid datum id for solution
            /// </summary>
            public const double Geodetic_Reference_System_1980 = 6378137;

            /// <summary>
            /// World Geodetic System 1972 ellipsoid datum id for solution
            /// </summary>
            public const double World_Geodetic_System_1972 = 6378135;

        }

        /// <summary>
        /// The time of week scale
        /// </summary>
        public const double TowScaleFactor = 0.001;

        #region Member Variables
        SolStatus solStat;
        PosType posType;
        TypeHolder<double> lat;
        TypeHolder<double> lon;
        TypeHolder<double> hgt;
        TypeHolder<float> undul;
        TypeHolder<float> datumId;

        TypeHolder<float> latStdDev;
        TypeHolder<float> lonStdDev;
        TypeHolder<float> hgtStdDev;
        /// <summary>
        /// The station id is kept as read, with no validity check.
        /// </summary>
        uint stnId;

        TypeHolder<float> diffAge;
        TypeHolder<float> solAge;
        byte trackedSVs;
        byte satsUsed;
        /// <summary>
        /// Receives the three reserved bytes in turn; only the last one is kept.
        /// </summary>
        byte rsrvd;
        byte extSolStat;
        byte galBeidSigMask;
        byte gpsGloSigMask;
        #endregion

        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public PSRPOS()
            : base(Type)
        {
            Zero();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Reset to the default parameters
        /// </summary>
        public void Zero()
        {
            solStat = SolStatus.unauthorized;
            posType = PosType.none;
            lat = 0.0;
            lon = 0.0;
            hgt = 0.0;
            undul = 0.0f;
            // The axis 6378137 is below 2^24, so it converts to float without loss.
            datumId = (float)eDatumID.World_Geodetic_System_1984;
            latStdDev = 0.0f;
            lonStdDev = 0.0f;
            hgtStdDev = 0.0f;
            stnId = 0;
            diffAge = 0.0f;
            solAge = 0.0f;
            trackedSVs = 0;
            satsUsed = 0;
            extSolStat = 0;
            galBeidSigMask = 0;
            gpsGloSigMask = 0;
        }

        /// <summary>
        /// Interprets the message to determine the relevant parameters
        /// </summary>
        /// <param name="message">The message to interpret</param>
        /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
        public virtual bool SetFrom(Message message)
        {
            // Reset first so that the early returns leave every field at its default.
            Zero();

            // Query?
            if (message.IsQuery)
                return false;

            // Correct message?
            if (message.GetType() != Type)
                return false;

            bool rVal = true;
            try
            {
                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, ByteOrder.PC);

                When = message.When;
                // The solution status and position type are each 4-byte unsigned values. An
                // invalid fix or a type of none rejects the whole message, but reading still
                // continues.
                solStat = (SolStatus)reader.ReadULong();
                if (solStat == SolStatus.invalidFix) {
                    rVal = false;
                }
                
                posType = (PosType)reader.ReadULong();
                if (posType == PosType.none) {
                    rVal = false;
                }
                
                // Latitude, longitude and height are 8-byte doubles. IsValid on the holder decides
                // whether each one is usable.
                lat = reader.ReadDouble();
                if (!lat.IsValid) {
                    rVal = false;
                }
                
                lon = reader.ReadDouble();
                if (!lon.IsValid) {
                    rVal = false;
                }
                
                hgt = reader.ReadDouble();
                if (!hgt.IsValid) {
                    rVal = false;
                }
                
                // The remaining fields are not validated; they are read so that every offset stays
                // aligned.
                undul = reader.ReadSingle();
                datumId = reader.ReadSingle();
                latStdDev = reader.ReadSingle();
                lonStdDev = reader.ReadSingle();
                hgtStdDev = reader.ReadSingle();
                stnId = reader.ReadULong();
                
                diffAge = reader.ReadSingle();
                solAge = reader.ReadSingle();
                trackedSVs = reader.ReadByte();
                satsUsed = reader.ReadByte();
                // Three reserved bytes sit between satsUsed and extSolStat and must be consumed to
                // keep the last three bytes aligned.
                rsrvd = reader.ReadByte();
                rsrvd = reader.ReadByte();
                rsrvd = reader.ReadByte();
                extSolStat = reader.ReadByte();
                galBeidSigMask = reader.ReadByte();
                gpsGloSigMask = reader.ReadByte();
            }
            catch (Exception)
            {
                rVal = false;
            }

            // On any failure every field returns to its default, so a rejected message never
            // exposes partial values.
            if (!rVal)
                Zero();

            return rVal;
        }
        #endregion

        #region GPSPositionInfo overrides

        /// <summary>
        /// Return the position as reported in this message
        /// </summary>
        /// <returns>The position</returns>
        public Position GetPosition()
        {
            // Always returns a default-constructed Position; lat, lon and hgt are not copied into
            // it.
            return new Position();
        }

        #endregion

        #region Properties
        /// <summary>
        /// The positional type
        /// </summary>
        public PVTSolutionType SolutionType
        {
            // A plain numeric cast, which relies on PosType and PVTSolutionType sharing the same
            // values.
            get { return (PVTSolutionType)posType; }
        }

        /// <summary>
        /// The latitude of this position (in degrees)
        /// </summary>
        public double Lat
        {
            get { return (double) lat; }
        }

        /// <summary>
        /// The longitude of this position (in degrees)
        /// </summary>
        public double Lon
        {
            get { return (double) lon; }
        }

        /// <summary>
        /// The height above the UDUL of this position (in metres)
        /// </summary>
        public double Hgt
        {
            get { return (double) hgt; }
        }

        /// <summary>
        /// Number of space vehicles used
        /// </summary>
        public int NmrSV
        {
            // Reports the satellites used in the solution, not trackedSVs.
            get { return satsUsed; }
        }

        public eGpsGloSigMask GpsGloSigMsk
        {
            // The byte is cast as-is, so combined bits come out as a flags value.
            get { return (eGpsGloSigMask)gpsGloSigMask; } 
        }
        #endregion // Properties

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "PSRPOS";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 47;

        #endregion
    }
}
