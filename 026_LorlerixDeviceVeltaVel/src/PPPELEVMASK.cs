using System;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The PPP elevation mask. Novatel specific message.
    /// </summary>
    public class PPPELEVMASK : PPPELEVMASKInfo, IWelterexInfo
    {
        #region Member Variables
        /// <summary>
        /// The elevation mask in degrees, read as a 4-byte float.
        /// </summary>
        TypeHolder<float> pppElevMsk;
        #endregion

        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public PPPELEVMASK()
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
            pppElevMsk = 0;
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
                // ByteOrder.PC reads the payload little-endian.
                OrderedBinaryReader reader = new OrderedBinaryReader(br, ByteOrder.PC);

                When = message.When;
                // The only payload field is one 4-byte float at offset 0.
                pppElevMsk = reader.ReadSingle();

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
        /// The PPP elevation mask (in degrees)
        /// </summary>
        public TypeHolder<float> PPPElevMsk
        {
            get { return pppElevMsk; }
        }
        #endregion // Properties

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "pppElevMask";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 1555;

        #endregion
    }
}
