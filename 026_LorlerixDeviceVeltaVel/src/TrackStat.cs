using System;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// OEM6 TRACKSTAT loader
    /// </summary>
    public class TrackStat : GPSRawInfo, IWelterexInfo
    {

        #region Constants

        /*****************************
        *           CLASS
        *****************************/
        public static string type = "TrackStat";

        /*****************************
        *           CLASS
        *****************************/
        public static int Ident = 83;

        #endregion Constants

        #region Private Data

        private int wnc = 0;
        private TypeHolder<float> tow = 0f;
        private SolStatus solStat = SolStatus.unauthorized;
        private PosType posType = PosType.none;
        private TypeHolder<float> cutOff = 0f;
        private uint chans = 0u;
        private bool isValid = false;
        
        #endregion Private Data

        #region Constructor
        /// <summary>
        /// Class Constructor
        /// </summary>
        public TrackStat() : base(type)
        {
            Zero();
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Zero data vars
        /// </summary>
        public void Zero()
        {
            solStat = SolStatus.unauthorized;
            posType = PosType.none;
            cutOff =  0f;
            chans = 0u;
            isValid = false;
        }

        /// <summary>
        /// Load a message.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            // clear before firing off
            Zero();
            
            if (message.IsQuery)
                return false;

            // The type is compared with "Raw", not with the TrackStat type string, so only
            // messages typed "Raw" are decoded.
            if (message.GetType() != "Raw")
                return false;

            bool ok = true;

            try
            {
                // the "When" of a recorded message. If message is
                // Present in realtime, this will be invalid. 
                // Message.Time can be used to determine time present
                // in the recording
                OrderedBinaryReader reader = message.Reader;
                base.When = message.When;

                // Week and time come from the header; the body starts with the solution status.
                wnc = message.wnc;
                tow = (float)message.tow;

                // read the data
                solStat = (SolStatus)reader.ReadULong();
                posType = (PosType)reader.ReadULong();
                cutOff = reader.ReadSingle();
                // The channel count is stored, but no per-channel records are read.
                chans = reader.ReadULong();
            }
            catch (Exception)
            {
                ok = false;
            }

            if (!ok)
                Zero();

            return ok;
        }
        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Tracking cut off angle
        /// </summary>
        public double Cutoff
        {
            get
            {
                // The stored float is widened to double, so the result keeps single precision.
                return (float)cutOff;
            }
        }
        #endregion Public Properies

        #region Nested Classes

        #endregion Nested Classes
    }
}
