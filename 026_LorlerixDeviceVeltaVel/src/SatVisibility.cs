using System;
using System.Linq;
using Lorlerix.API;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Sat Info class, based on SV Visibility responses from the Welterex
    /// </summary>
    public class SatVisibility : SatInfoBase<SatVisibility.SV>
    {
        /// <summary>
        /// The type name.
        /// </summary>
        public const string Type = "SatVisibility";

        /// <summary>
        /// The identifier.
        /// </summary>
        public const int Ident = 4012;

        #region Initialisation
        /// <summary>
        /// Construct an instance.
        /// </summary>
        public SatVisibility() : base(SatVisibility.Ident, SatVisibility.Type)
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

            /// <summary>
            /// The id of the SV (Base 1 )
            /// </summary>
            public int svID;

            /// <summary>
            /// The constellation of the SV
            /// </summary>
            public SVConstellation constellation;

            /// <summary>
            /// The Glonass Frequency slot
            /// </summary>
            public int freqNr;

            /// <summary>
            /// The azimuth (degrees)
            /// </summary>
            public double azimuth;

            /// <summary>
            /// The elevation (degrees)
            /// </summary>
            public double elevation;

            /// <summary>
            /// The SV's orbit direction
            /// </summary>
            public SVDirection direction;
		
            /// <summary>
            /// The (almanac) information source
            /// </summary>
            public InfoSource source;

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
                try
                {
                    int numRead = 0;
                    // The block starts with the same PRN and frequency bytes as the Cartesian
                    // block, decoded the same way.
                    int prn = reader.ReadByte();
                    ++numRead;
                    IDOffset.GetConstellation(prn, out svID, out constellation);
                    freqNr = reader.ReadByte();
                    ++numRead;
                    if (constellation == SVConstellation.Glonass)
                    {
                        // Glonass frequency numbers are sent offset by 8, so a raw 7 becomes
                        // -1.
                        freqNr -= 8;
                    }
                    ushort azi = reader.ReadUInt16();
                    numRead += 2;
                    // The raw value is unsigned hundredths of a degree, so 12345 becomes 123.45°.
                    azimuth = (0.01 * azi);
                    // Elevation is signed because an SV below the horizon has a negative value; a
                    // raw -500 becomes -5.00°.
                    short ele = reader.ReadInt16();
                    numRead += 2;
                    elevation = (0.01 * ele);
                    // Direction and source are cast straight from their bytes with no range check,
                    // so values outside the enum can appear.
                    byte dir = reader.ReadByte();
                    ++numRead;
                    direction = (SVDirection)dir;
                    byte src = reader.ReadByte();
                    ++numRead;
                    source = (InfoSource)src;

                    // The fixed fields take 8 bytes; the loop skips any extra bytes in a longer
                    // block, so the next SV starts where the header says it does.
                    while (numRead < length)
                    {
                        reader.ReadByte();
                        ++numRead;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Exception processing SatVisibility SV Block: " + ex.Message);
                    return false;
                }

                // Unlike the Cartesian SV, no SV number is singled out here; only an unknown
                // constellation or a zero SV number rejects the block.
                return ((int)constellation != 0) && (svID != 0);
            }


            /// <summary>
            /// Reset to zero/empty state.
            /// </summary>
            private void Zero()
            {
                svID = 0;
                constellation = SVConstellation.Unknown;
                freqNr = 0;
                azimuth = 0;
                elevation = 0;
                // 0xFF is used here as the "not set" value for direction and source.
                direction = (SVDirection)0xFF;
                source = (InfoSource)0xFF;
            }
            #endregion
        };
        #endregion
    }
}
