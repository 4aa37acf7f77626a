using System;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The PPP control. Novatel specific message.
    /// </summary>
    public class PPPControl : PPPControlInfo, IWelterexInfo
    {
        #region Member Variables
        /// <summary>
        /// The value is cast straight from the wire, so a number with no named member is kept as a
        /// raw ePPPType value.
        /// </summary>
        ePPPType ppp;
        #endregion

        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public PPPControl() : base(Type)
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
            ppp = ePPPType.NONE;
        }

        /// <summary>
        /// Interprets the message to determine the relevant parameters
        /// </summary>
        /// <param name="message">The message to interpret</param>
        /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
        public virtual bool SetFrom(Message message)
        {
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
                // The first four payload bytes hold the PPP type as an unsigned integer. It is
                // cast without any range check.
                ppp = (ePPPType)reader.ReadULong();

            }
            catch (Exception)
            {
                rVal = false;
            }

            if (!rVal)
                Zero();

            return rVal;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The current PPP type
        /// </summary>
        public ePPPType PPP
        {
            get { return ppp; }
        }
        #endregion // Properties

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "PppCtrl";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 1707;

        /// <summary>
        /// The PPP correction method used by the correction data stream.
        /// </summary>
        public enum ePPPType
        {
            /// <summary>
            /// No system or provider
            /// </summary>
            NONE = 0,
            /// <summary>
            /// TerraStar provider
            /// </summary>
            TERRASTAR = 1,
            /// <summary>
            /// Lorlerix provider
            /// </summary>
            LORLERIX = 2,
            /// <summary>
            /// Fugro Pace provider
            /// </summary>
            PACE = 3,
            /// <summary>
            /// TerraStar C
            /// </summary>
            ULTRA = 5,
            /// <summary>
            /// TerraStar D
            /// </summary>
            TERRASTAR_D = 6,
            /// <summary>
            /// Fugro Apex
            /// </summary>
            APEX = 7,
            /// <summary>
            /// Value 4 and the values between 8 and 99 have no named member.
            /// </summary>
            AUTO = 100
        }
        #endregion
    }
}
