using System;
using Lorlerix.API;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The residual and probability statistics from RAIM. Novatel specific message.
    /// </summary>
    public class RAIMStatistics : GPSPositionInfo, INovatelInfo
    {
        /// <summary>
        /// The time of week scale
        /// </summary>
        const double TowScaleFactor = 0.001;
        /// <summary>
        /// The scale factor for the overall model value
        /// </summary>
        const double OverallModelScaleFactor = 2e-5;

        #region Member Variables
        /// <summary>
        /// Time of week in milliseconds.
        /// </summary>
        uint tow;
        ushort wnc;
        byte integrityFlag;
        TypeHolder<float> herlPosition;
        TypeHolder<float> verlPosition;
        TypeHolder<float> herlVelocity;
        TypeHolder<float> verlVelocity;
        /// <summary>
        /// Raw count; OverallModel multiplies it by 2e-5.
        /// </summary>
        ushort overallModel;
        #endregion

        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public RAIMStatistics()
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
            tow = 0;
            wnc = 0;
            integrityFlag = 0;
            herlPosition = 0.0f;
            verlPosition = 0.0f;
            herlVelocity = 0.0f;
            verlVelocity = 0.0f;
            overallModel = 0;
        }

        /// <summary>
        /// Interprets the message to determine the relevant parameters
        /// </summary>
        /// <param name="message">The message to interpret</param>
        /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
        public virtual bool SetFrom(Message message)
        {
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
                // The layout is 26 bytes: tow (4), wnc (2), flag (1), reserved (1), four floats
                // (16) and the model value (2).
                int numRead = 0;
                tow = reader.ReadULong();
                numRead += 4;
                if (tow == uint.MaxValue)
                    rVal = false;

                wnc = reader.ReadUShort();
                numRead += 2;
                if (wnc == ushort.MaxValue)
                    rVal = false;

                integrityFlag = reader.ReadByte();
                ++numRead;

                // Reserved
                reader.ReadByte();
                ++numRead;

                herlPosition = reader.ReadSingle();
                numRead += 4;
                // The value -2e10 marks a do-not-use field, but reading continues so that later
                // offsets stay aligned.
                if (herlPosition == (float)-2e10)
                    rVal = false;

                verlPosition = reader.ReadSingle();
                numRead += 4;
                if (verlPosition == (float)-2e10)
                    rVal = false;

                herlVelocity = reader.ReadSingle();
                numRead += 4;
                if (herlVelocity == (float)-2e10)
                    rVal = false;

                verlVelocity = reader.ReadSingle();
                numRead += 4;
                if (verlVelocity == (float)-2e10)
                    rVal = false;

                overallModel = reader.ReadUInt16();
                numRead += 2;
                // A value of ushort.MaxValue marks the model value as not available.
                if (overallModel == ushort.MaxValue)
                    rVal = false;
            }
            catch (Exception)
            {
                rVal = false;
            }

            // On any failure every field returns to its default.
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
            get { return TowScaleFactor * tow; }
        }

        /// <summary>
        /// Weeknumber
        /// </summary>
        public ushort WNc
        {
            get { return wnc; }
        }

        /// <summary>
        /// 1 = One or more channels have been flagged as a FAILURE in the position domain, 0 = No channel failed.
        /// </summary>
        public byte IntegrityFlag
        {
            get { return integrityFlag; }
        }

        /// <summary>
        /// This is the Horizontal Estimation Residual Limit (HERL) position value that has been S-basis transformed. For information on this transformation, contact NovAtel at http://www.novatel.com/support to speak to an Applications Engineer.
        /// </summary>
        public TypeHolder<float> HERLPosition
        {
            get { return herlPosition; }
        }

        /// <summary>
        /// This is the Vertical Estimation Residual Limit (VERL) position value that has been S-basis transformed. For information on this transformation, contact NovAtel at http://www.novatel.com/support to speak to an Applications Engineer.
        /// </summary>
        public TypeHolder<float> VERLPosition
        {
            get { return verlPosition; }
        }

        /// <summary>
        /// This is the Horizontal Estimation Residual Limit (HERL) velocity value that has been S - basis transformed. For information on this transformation, contact NovAtel at http://www.novatel.com/support to speak to an Applications Engineer.
        /// </summary>
        public TypeHolder<float> HERLVelocity
        {
            get { return herlVelocity; }
        }

        /// <summary>
        /// This is the Vertical Estimation Residual Limit (VERL) velocity value that has been S - basis transformed. For information on this transformation, contact NovAtel at http://www.novatel.com/support to speak to an Applications Engineer.
        /// </summary>
        public TypeHolder<float> VERLVelocity
        {
            get { return verlVelocity; }
        }

        /// <summary>
        /// Based on the number of degrees of freedom of the correction and the P_FA probability, a threshold is selected from a statistical table. The chi - squared residual test statistic is then compared to the selected threshold. A check mark (O) indicates that the chi - squared residual test passed. A dot(.) indicates that the test failed.
        /// </summary>
        public double OverallModel
        {
            // Example: a raw value of 50000 gives 1.0.
            get { return OverallModelScaleFactor * overallModel; }
        }
        #endregion // Properties

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "RAIMStatistics";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 4011;
        #endregion
    }
}
