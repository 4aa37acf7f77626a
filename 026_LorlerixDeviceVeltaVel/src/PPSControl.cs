using System;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The PPS control. Novatel specific message.
    /// </summary>
    public class PPSControl : PPSControlInfo, IWelterexInfo
    {
        #region Member Variables
        eSwitch swtch;
        ePolarity polarity;
        TypeHolder<double> period;
        /// <summary>
        /// The pulse width is kept as the raw unsigned value from the message.
        /// </summary>
        uint pulseW;
        #endregion

        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public PPSControl()
            : base(Type)
        {
            // Defaults are DISABLE and NEGATIVE, the zero members of both enums.
            Zero();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Reset to the default parameters
        /// </summary>
        public void Zero()
        {
            swtch = eSwitch.DISABLE;
            polarity = ePolarity.NEGATIVE;
            period = 0;
            pulseW = 0;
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
                // The payload is 20 bytes in this order: switch (4), polarity (4), period as a
                // double (8) and pulse width (4). Changing the order shifts every later field.
                swtch = (eSwitch)reader.ReadULong();
                polarity = (ePolarity)reader.ReadULong();
                period = reader.ReadDouble();
                pulseW = reader.ReadULong();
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
        /// The switch for enabling PPS or not
        /// </summary>
        public eSwitch Swtch
        {
            get { return swtch; }
        }

        /// <summary>
        /// The polarity of the PPS pin
        /// </summary>
        public ePolarity Polarity
        {
            get { return polarity; }
        }

        /// <summary>
        /// The PPS period
        /// </summary>
        public TypeHolder<double> Period
        {
            get { return period; }
        }

        /// <summary>
        /// The width of the PPS pulse
        /// </summary>
        public uint PulseW
        {
            get { return pulseW; }
        }
        #endregion // Properties

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "PpsCtrl";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 613;

        /// <summary>
        /// The PPS status
        /// </summary>
        public enum eSwitch
        {
            DISABLE,
            ENABLE,
            ENABLE_FINETIME,
            /// <summary>
            /// The members take the implicit values 0 to 3, which must line up with the values on
            /// the wire.
            /// </summary>
            ENABLE_FINETIME_MINUTEALIGN
        }

        /// <summary>
        /// The PPS polarity
        /// </summary>
        public enum ePolarity
        {
            NEGATIVE,
            POSITIVE
        }
        #endregion
    }
}
