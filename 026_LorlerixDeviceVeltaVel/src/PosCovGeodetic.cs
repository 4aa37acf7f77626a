using System;
using Lorlerix.API;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The GPS position information covariance, geodetic datum. Novatel specific message.
    /// </summary>
    public class PosCovGeodetic : GPSPositionInfo, INovatelInfo
    {
        /// <summary>
        /// The time of week scale
        /// </summary>
        public const double TowScaleFactor = 0.001;

        #region Member Variables
        /// <summary>
        /// Time of week as received, in milliseconds; ToW scales it to seconds.
        /// </summary>
        uint tow;
        ushort wnc;
        byte mode;
        byte error;

        TypeHolder<float> cov_phi;
        TypeHolder<float> cov_lambda;
        TypeHolder<float> cov_h;
        TypeHolder<float> cov_b;

        TypeHolder<float> cov_phiLambda;
        TypeHolder<float> cov_phiH;
        TypeHolder<float> cov_phiB;

        TypeHolder<float> cov_lambdaH;
        TypeHolder<float> cov_lambdaB;

        TypeHolder<float> cov_hB;
        #endregion

        #region Constructor

        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public PosCovGeodetic()
            : base(Type)
        {
            // Only the header fields are reset here; the covariance holders keep whatever they
            // were constructed with until SetFrom assigns them.
            Zero();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Reset to the default parameters
        /// </summary>
        public void Zero()
        {
            tow = 0;
            wnc = 0;
            mode = 0;
            error = 0;
        }

        /// <summary>
        /// Interprets the message to determine the relevant parameters
        /// </summary>
        /// <param name="message">The message to interpret</param>
        /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
        public virtual bool SetFrom(Message message)
        {
            // Reset first so that each early return below leaves the header fields at their
            // defaults.
            Zero();

            // Query?
            if (message.IsQuery)
                return false;

            // Correct message?
            if (message.GetType() != Type)
                return false;

            bool rVal = true;
            var reader = message.Reader;
            When = message.When;
            try
            {
                // A value of uint.MaxValue marks the time of week as not available.
                tow = reader.ReadULong();
                if (tow == uint.MaxValue)
                    rVal = false;

                wnc = reader.ReadUShort();
                if (wnc == ushort.MaxValue)
                    rVal = false;

                mode = reader.ReadByte();
                error = reader.ReadByte();

                // The value -2e10 marks a do-not-use field. Reading continues after a failed check
                // so that every later field is still taken from its own offset.
                cov_phi = reader.ReadSingle();
                if (cov_phi == (float)-2e10)
                    rVal = false;

                cov_lambda = reader.ReadSingle();
                if (cov_lambda == (float)-2e10)
                    rVal = false;

                cov_h = reader.ReadSingle();
                if (cov_h == (float)-2e10)
                    rVal = false;

                cov_b = reader.ReadSingle();
                if (cov_b == (float)-2e10)
                    rVal = false;

                cov_phiLambda = reader.ReadSingle();
                if (cov_phiLambda == (float)-2e10)
                    rVal = false;

                cov_phiH = reader.ReadSingle();
                if (cov_phiH == (float)-2e10)
                    rVal = false;

                cov_phiB = reader.ReadSingle();
                if (cov_phiB == (float)-2e10)
                    rVal = false;

                cov_lambdaH = reader.ReadSingle();
                if (cov_lambdaH == (float)-2e10)
                    rVal = false;

                cov_lambdaB = reader.ReadSingle();
                if (cov_lambdaB == (float)-2e10)
                    rVal = false;

                cov_hB = reader.ReadSingle();
                if (cov_hB == (float)-2e10)
                    rVal = false;
            }
            catch (Exception)
            {
                rVal = false;
            }

            // Zero resets only tow, wnc, mode and error. The covariance fields keep the values
            // just parsed even when the message is rejected.
            if (!rVal)
                Zero();

            return rVal;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Time in seconds since the start of the week
        /// </summary>
        public double ToW
        {
            // Example: tow 345600000 ms gives 345600 s.
            get { return TowScaleFactor * tow; }
        }

        /// <summary>
        /// Weeknumber
        /// </summary>
        public ushort WNc
        {
            get { return wnc; }
        }

        public PVTSolutionType SolutionType
        {
            // Bit 7 of the mode byte is set in 2D mode. For example, mode 0x81 gives TwoD.
            get { return (PVTSolutionType)((mode & 0x80) >> 7); }
        }

        public PVTError Error
        {
            get { return (PVTError)error; }
        }

        public TypeHolder<float> Phi
        {
            get { return cov_phi; }
        }

        public TypeHolder<float> Lambda
        {
            get { return cov_lambda; }
        }

        public TypeHolder<float> H
        {
            get { return cov_h; }
        }

        public TypeHolder<float> B
        {
            get { return cov_b; }
        }

        public TypeHolder<float> PhiLambda
        {
            get { return cov_phiLambda; }
        }

        public TypeHolder<float> PhiH
        {
            get { return cov_phiH; }
        }

        public TypeHolder<float> PhiB
        {
            get { return cov_phiB; }
        }

        public TypeHolder<float> LambdaH
        {
            get { return cov_lambdaH; }
        }

        public TypeHolder<float> LambdaB
        {
            get { return cov_lambdaB; }
        }

        public TypeHolder<float> HB
        {
            get { return cov_hB; }
        }
        #endregion // Properties

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "PosCovGeodetic";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 5906;
        #endregion
    }
}
