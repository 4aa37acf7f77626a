using System;
using Lorlerix.API;
using Lorlerix.APISupport;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the VeltaVel receiver binary output message "HEADINGA"
    /// </summary>
    public class Heading : HeadInfo, IWelterexInfo
    {
        public static string Type = "Heading";  // Textual name of message, based on Novatel convention.
        public static int Ident = 971;	// Binary message number, based on Novatel convention.

        private SolStatus solStat;      // Solution Status
        private PosType posType;        // Position Type;
        private TypeHolder<float> _hdg;           // Estimated Heading
        
        public Heading() : base(Type)
        {
            Zero();
        }

        /// <summary>
        /// Resets heading information to default values.
        /// </summary>
        public void Zero()
        {
            // Defaults mark the heading as unavailable (unauthorized status, no position type)
            // with a value of 0.
            solStat = SolStatus.unauthorized;
            posType = PosType.none;
            _hdg = 0;
        }

        /// <summary>
        /// Transfers information from Novatel "HEADINGA" message. If an error is encountered, the function
        /// calls Zero to re-initialise class members.
        /// </summary>
        /// <param name="message">Raw Novatel message</param>
        /// <returns></returns>
        public virtual bool SetFrom(Message message)
        {
            bool rv = true;

            try
            {

                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);
                When = message.When;

                // Solution status is the first 32-bit field. invalidFix makes the result false,
                // and all fields are then reset by Zero; insufficientObs still keeps the decoded
                // heading.
                solStat = (SolStatus) reader.ReadULong();
                if (solStat == SolStatus.insufficientObs) {
                    rv = true;
                }
                else if (solStat == SolStatus.invalidFix)
                {
                    rv = false;
                }

                posType = (PosType) reader.ReadULong();
                // A 4-byte float sits between the position type and the heading; it is read only
                // to skip it.
                reader.ReadSingle();
                _hdg = reader.ReadSingle();
            }
            catch (Exception)
            {
                rv = false;
            }
            if (!rv) Zero();
            return rv;
        }

        public SolStatus SolStat
        {
            get { return solStat; }
        }

        public TypeHolder<float>hdg
        {
            get { return _hdg; }
        }
        
    }
}
