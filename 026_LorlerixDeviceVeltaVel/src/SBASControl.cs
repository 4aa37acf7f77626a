using System;
using Lorlerix.APISupport;
using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the VeltaVel receiver binary message "SBASCTRLB" and provides
    /// automatic generation for this message's SET command.The message is used to enable/disable SBAS correction and set SBAS PRN.
    /// </summary>
    public class SBASControl : SBASControlInfo, IWelterexInfo
    {
        public static string Type = "SbasCtrl";	// Textual name of message, based on Novatel convention.
        public static int Ident = 652;		// Binary message number, based on Novatel convention.
        public enum eSwitch { DISABLE = 0, ENABLE = 1 };
        public enum eSystemTypes { NONE = 0, AUTO = 1, ANY = 2, WAAS = 3, EGNOS = 4, MSAS = 5, GAGAN = 6, QZSS = 7 };
        public enum eTestMode { NONE = 0, ZEROTOTWO = 1, IGNOREZERO = 2 };

        private eSwitch swtch;
        private eSystemTypes sTypes;
        private uint prn;
        private eTestMode testMode;

        public SBASControl() : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
            // Defaults are SBAS disabled, automatic system selection, PRN 0 and no test mode.
            swtch = eSwitch.DISABLE;
            sTypes = eSystemTypes.AUTO;
            prn = 0;
            testMode = eTestMode.NONE;
        }

        /// <summary>
        /// No query or type check is made here, so the payload of any message passed in is read as
        /// four 32-bit fields.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            bool rv = true;

            try
            {
                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);
                // When is copied before decoding, so it is updated even if a later read throws.
                When = message.When;

                // Each field is a 32-bit unsigned value cast to an enum; values outside the enum
                // are kept as raw numbers.
                swtch = (eSwitch)reader.ReadULong();
                sTypes = (eSystemTypes)reader.ReadULong();
                prn = reader.ReadULong();
                testMode = (eTestMode)reader.ReadULong();
            }
            catch (Exception)
            {
                rv = false;
            }

            if (!rv) Zero();
            return rv;
        }

        public eSwitch Swtch
        {
            get { return swtch; }
        }
        public eSystemTypes STypes
        {
            get { return sTypes; }
        }
        public uint PRN
        {
            get { return prn; }
        }
    }
}
