/*
 * Reads raw almanac messages: week, time of week and a record count from the payload, then that
 * many records, each a 16-bit id and 30 bytes of subframe data. GetGPSAlmanac turns each stored
 * record into an almanac entry through Extract. Extract takes the PRN from bytes 2 and 3 of the
 * page data and zeroes every other term. Extract steps through the records with the shared idx
 * cursor, which is why GetGPSAlmanac resets it before looping.
 */
using System;
using System.Collections.Generic;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// RAWALM Loader
    /// </summary>
    public class RawAlm : GPSInfo, IWelterexInfo
    {
        #region Constants

        /*****************************
        *           CLASS
        *****************************/
        public static string Type = "RawAlm";

        /*****************************
        *           CLASS
        *****************************/
        public static int Ident = 74;

        /*****************************
        *           CLASS
        *****************************/
        public static Message Query = new Message(Type, true);

        #endregion Constants

        #region Private Data

        /// <summary>
        /// Unlike the range loaders, this loader takes week and time of week from the payload, not
        /// the message header.
        /// </summary>
        private uint       wnc  = 0u;
        private uint       tow  = 0u;
        /// <summary>
        /// Record count read from the payload; Zero sets it back to 0.
        /// </summary>
        private uint       subf = 0u;
        private GPSTime    toi  = new GPSTime();
        private bool       isValid = false;

        private List<SV>   sv;

        /// <summary>
        /// Replaced with a new set on each GetGPSAlmanac call.
        /// </summary>
        private IAlmanacGPSSVSet svs;

        /// <summary>
        /// Index of the next record Extract reads; reset by both Zero and GetGPSAlmanac.
        /// </summary>
        private int idx = 0;
        #endregion Private Data

        #region Constructor
        /// <summary>
        /// Class Constructor
        /// </summary>
        public RawAlm() : base(RawAlm.Ident, RawAlm.Type, RawAlm.Type)
        {
            sv = new List<SV>();
            Zero();
        }
	    #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Zero data vars
        /// </summary>
        public void Zero()
        {
            subf = 0;
            isValid = false;
            sv.Clear();
            idx = 0;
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

            if (message.GetType() != RawAlm.Type)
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

                wnc = reader.ReadULong();
                tow = reader.ReadULong();
                subf = reader.ReadULong();

                // Each pass reads 32 bytes, 2 for the id and 30 for the page. A short record
                // clears everything read so far and fails the whole message.
                for (var n = 0u; n < subf; n++)
                {
                    var almanac = new SV();
                    if (almanac.SetFrom(reader))
                    {
                        sv.Add(almanac);
                    }
                    else
                    {
                        Zero();
                        return false; // invalidates whole collection
                    }
                }

            }
            catch (Exception e)
            {
                ok = false;
            }

            if (!ok)
                Zero();
            return ok;
        }

        /// <summary>
        /// Reads the record at idx and advances idx. Calling it more often than there are records
        /// indexes past the list and throws.
        /// </summary>
        public bool Extract(AlmanacGPSSV alm)
        {
            byte[] prnBytes = new byte[8];
            // Of the eight bytes copied, only the first two, pageData[2] and pageData[3], are used
            // below.
            Array.Copy(sv[idx].local.pageData, 2, prnBytes, 0, 8);
            // BitConverter uses the machine's byte order; on a little-endian machine, pageData[2]
            // = 5 and pageData[3] = 0 give PRN 5.
            IXMETRA.GNSS.PRN prn = new PRN(BitConverter.ToInt16(prnBytes, 0));
            alm.PRN = prn;

            // All other almanac terms are set to zero.
            alm.ToA = GPSTime.Zero;
            alm.ToI = GPSTime.Zero;
            alm.Health = 0;
            alm.Eccent = 0;
            alm.I0 = SAngle.Zero;
            alm.OmegaDot = SAngle.Zero;
            alm.RootA = 0;
            alm.Omega0 = SAngle.Zero;
            alm.Omega = SAngle.Zero;
            alm.M0 = SAngle.Zero;
            alm.Af0 = 0;
            alm.Af1 = 0;

            idx++;

            return true;
        }

        public IAlmanacGPSSVSet GetGPSAlmanac()
        {
            svs = new AlmanacGPSSVSet();
            // Resets the cursor so the loop's Extract calls cover sv from the first record, one
            // call per record.
            idx = 0;
            foreach(SV a in sv)
            {
                AlmanacGPSSV alm = new AlmanacGPSSV();
                // The entry is then added by casting SVs to List<IAlmanacGPSSV>, which throws
                // InvalidCastException if SVs is some other type.
                this.Extract(alm);
                ((List<IAlmanacGPSSV>)svs.SVs).Add(alm);
            }

            return svs;
        }
        #endregion Public Methods

        #region Nested Classes
        public struct sRawAlmSV
        {
            private List<string>    body;       //<0          // Junk
            public ushort           id;         //<(STRING)   // salite signal indentification number              
            public byte[]           pageData;   //<(UCHAR[30])// subframe data. 
            /// <summary>
            /// Uninitialize everything
            /// </summary>
            public void Reset()
            {
                body = new List<string>();
                body.Clear();
                id = 0;
                // A new 30-byte array on each Reset keeps each record's page data separate,
                // because copying this struct copies only the array reference.
                pageData = new byte[30];
            }

            /// <summary>
            /// Assume everything is little endian
            /// </summary>
            public bool SetFrom(OrderedBinaryReader reader)
            {
                Reset();

                try
                {
                    id = reader.ReadUShort();

                    for(int i=0;i<30;++i)
                    {
                        pageData[i] = reader.ReadByte();
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
                return true;
            }
        }

        public class SV
        {
            public sRawAlmSV local;

            public SV(){}
            /// <summary>
            /// Load a message.
            /// </summary>
            public virtual bool SetFrom(OrderedBinaryReader reader)
            {
                try
                {
                    if (!local.SetFrom(reader))
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion Nested Classes
    }
}
