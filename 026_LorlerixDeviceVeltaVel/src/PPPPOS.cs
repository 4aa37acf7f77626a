using System;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The PPP position. Novatel specific message.
    /// </summary>
    public class PPPPOS : GPSPositionInfo, IWelterexInfo
    {
        /// <summary>
        /// The time of week scale
        /// </summary>
        public const double TowScaleFactor = 0.001;

        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public PPPPOS()
            : base(Type)
        {
            // Zero has no fields to reset; the payload is not decoded into any state.
            Zero();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Reset to the default parameters
        /// </summary>
        public void Zero()
        {
        }

        /// <summary>
        /// Interprets the message to determine the relevant parameters
        /// </summary>
        /// <param name="message">The message to interpret</param>
        /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
        public virtual bool SetFrom(Message message)
        {
            // Only When is taken from the message; nothing is read from the payload even though a
            // reader is built for it.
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

        /// <summary>
        /// Always returns a default-constructed Position; no values from the message are copied
        /// into it.
        /// </summary>
        public Position GetPosition() {
            return new Position();
        }

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "PPPPOS";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 1538;

        #endregion
    }
}
