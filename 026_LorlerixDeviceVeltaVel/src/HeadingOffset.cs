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
    /// This class represents the VeltaVel receiver binary output message carrying heading and pitch offsets.
    /// </summary>
    public class HeadingOffset : HeadOffsetInfo, IWelterexInfo
    {
        public static string Type = "HeadingOffset";  // Textual name of message, based on Novatel convention.
        public static int Ident = 1082;	// Binary message number, based on Novatel convention.

        private TypeHolder<float> _hdgOffset; // Heading offset estimation in deg
        private TypeHolder<float> _pitchOffset; // Pitch offset estimation in deg

        public HeadingOffset() : base(Type)
        {
            Zero();
        }

        /// <summary>
        /// Resets offset information to default values.
        /// </summary>
        public void Zero()
        {
            // Both offsets default to 0 degrees.
            _hdgOffset = 0;
            _pitchOffset = 0;
        }

        /// <summary>
        /// Transfers information from Novatel heading offset message. If an error is encountered, the function
        /// calls Zero to re-initialise class members.
        /// </summary>
        /// <param name="message">Raw Novatel message</param>
        /// <returns></returns>
        public virtual bool SetFrom(Message message)
        {
            // There is no query or type check and no clearing first, so fields keep their previous
            // values until they are read.
            bool rv = true;

            try
            {

                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);
                When = message.When;

                // The payload is two 4-byte floats in degrees, heading offset first and then pitch
                // offset.
                _hdgOffset = reader.ReadSingle();
                _pitchOffset = reader.ReadSingle();
            }
            catch (Exception)
            {
                rv = false;
            }
            if (!rv) Zero();
            return rv;
        }

        public TypeHolder<float> HdgOffset
        {
            get { return _hdgOffset; }
        }

        public TypeHolder<float> PitchOffset
        {
            get { return _pitchOffset; }
        }

    }
}
