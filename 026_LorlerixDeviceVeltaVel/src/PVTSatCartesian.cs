using System;
using System.Linq;
using Lorlerix.API;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Sat Info class, based on data responses from the Welterex
    /// </summary>
    public class PVTSatCartesian : SatInfoBase<PVTSatCartesian.SV>
    {
        /// <summary>
        /// The type name.
        /// </summary>
        public const string Type = "PVTSatCartesian";

        /// <summary>
        /// The identifier.
        /// </summary>
        public const int Ident = 4008;

        #region Initialisation
        /// <summary>
        /// Construct an instance.
        /// </summary>
        public PVTSatCartesian() : base(PVTSatCartesian.Ident, PVTSatCartesian.Type)
        {
        }
        #endregion

        #region Sat Sub Class
        /// <summary>
        /// Class to represent a single SV
        /// </summary>
        public class SV : ISatInfoBaseSV
        {
            #region Fields

            public int svID;
            public SVConstellation constellation;
            public int freqNr;
            public int IODE;

            public double x;
            public double y;
            public double z;
            public float vx;
            public float vy;
            public float vz;

            #endregion

            #region Methods
			
            /// <summary>
            /// Fill the values in this structure from the specified data reader
            /// </summary>
            /// <param name="reader">
            /// Data sgmnt to read from.
            /// </param>
            /// <param name="length">
            /// the block length
            /// </param>
            /// <returns>
            /// Whether the SV is usable
            /// </returns>
            public bool SetFrom(OrderedBinaryReader reader, int length)
            {
                bool usable = true;

                try
                {
                    int numRead = 0;
                    // One byte carries both the constellation and the SV number; IDOffset splits
                    // them.
                    int prn = reader.ReadByte();
                    ++numRead;
                    IDOffset.GetConstellation(prn, out svID, out constellation);
                    // SV number 62 is decoded but reported as unusable.
                    if (svID == 62) usable = false;

                    freqNr = reader.ReadByte();
                    ++numRead;
                    // Glonass frequency numbers are sent offset by 8, so a raw 7 becomes -1 and a
                    // raw 8 becomes 0.
                    if (constellation == SVConstellation.Glonass)
                    {
                        freqNr -= 8;
                    }
                    IODE = reader.ReadUShort();
                    numRead += 2;
                    // The fixed fields take 38 bytes (1+1+2+3×8+3×4); the loop below skips the
                    // rest of a longer block. A block shorter than 38 still reads all 38 bytes,
                    // which misaligns the following blocks.
                    x = reader.ReadDouble();
                    numRead += 8;
                    y = reader.ReadDouble();
                    numRead += 8;
                    z = reader.ReadDouble();
                    numRead += 8;
                    vx = reader.ReadSingle();
                    numRead += 4;
                    vy = reader.ReadSingle();
                    numRead += 4;
                    vz = reader.ReadSingle();
                    numRead += 4;

                    while (numRead < length)
                    {
                        reader.ReadByte();
                        ++numRead;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Exception processing PVTSatCartesian SV block: " + ex.Message);
                    return false;
                }

                // Requires a known constellation and a non-zero SV number as well as the usability
                // check above.
                return (usable && ((int)constellation != 0) && ((int)svID != 0));
            }

            /// <summary>
            /// Reset to zero/empty state.
            /// </summary>
            private void Zero()
            {
                svID = 0;
                constellation = SVConstellation.Unknown;
                freqNr = 0;
                IODE = 0;
                x = y = z = 0.0;
                vx = vy = vz = 0.0f;
            }

            #endregion
        };

        #endregion
    }
}
