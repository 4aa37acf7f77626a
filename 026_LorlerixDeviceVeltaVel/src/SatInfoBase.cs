using System;
using System.Collections.Generic;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Sat Info class, based on SV data responses from the Welterex
    /// </summary>
    /// 
    /// <typeparam name="SVInfoType">
    /// Class to represent single SV
    /// </typeparam>
    public class SatInfoBase<SVInfoType> : GPSInfo, IWelterexInfo
        where SVInfoType : class,ISatInfoBaseSV, new()
    {
        #region Fields

        /// <summary>
        /// Flag indicating if the message is invalid
        /// </summary>
        protected bool isValid = false;

        /// <summary>
        /// GPS time in SV message
        /// </summary>
        private IXMETRA.GNSS.GPSTime gpsTime = new IXMETRA.GNSS.GPSTime();

        /// <summary>
        /// The list of SVs
        /// </summary>
        private List<SVInfoType> svs = new List<SVInfoType>();

        #endregion

        #region Initialisation
        /// <summary>
        /// Construct an instance.
        /// </summary>
        /// 
        /// <param name="ident">
        /// Identifier for this type.
        /// </param>
        /// 
        /// <param name="type">
        /// String identifier for this type.
        /// </param>
        protected SatInfoBase(int ident, string type) : base(ident, type, type)
        {
            // Starts every instance with an empty SV list and a default GPS time, so the
            // properties are usable before any message is parsed.
            Zero();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the GPS Time of the SV message
        /// </summary>
        public IXMETRA.GNSS.GPSTime GPS
        {
            get
            {
                return gpsTime;
            }
        }

        /// <summary>
        /// Gets the list of all SVs.
        /// </summary>
        public List<SVInfoType> SVInfo
        {
            get
            {
                return svs;
            }
        }

        #endregion

        #region Implementation of IWelterexInfo.

        /// <summary>
        /// Reset to zero/empty state
        /// </summary>
        public virtual void Zero()
        {
            gpsTime = new IXMETRA.GNSS.GPSTime();
            svs.Clear();
        }

        /// <summary>
        /// Fill the values in this structure based on the specified WelteRex 
        /// message.
        /// </summary>
        /// 
        /// <param name="message">
        /// WelteRex message with these data.
        /// </param>
        /// 
        /// <returns>
        /// True if the values are valid, false if not.
        /// </returns>
        public virtual bool SetFrom(Message message)
        {
            // Clears the previous contents first, so a rejected or failed message never leaves
            // data from an earlier one behind.
            Zero();
            if (message.IsQuery) return false;
            if (message.GetType() != InfoType) return false;

            // Stays true unless the time-of-week or week number carries its all-ones "not
            // available" value, or a later step resets it.
            isValid = true;

            try
            {
                IXMETRA.IO.Bytes bytes = message.Data;
                IXMETRA.IO.BytesReader br = new IXMETRA.IO.BytesReader(bytes);
                IXMETRA.IO.OrderedBinaryReader obr = new IXMETRA.IO.OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);

                When = message.When;
                // Time of week is in milliseconds; 0.001 converts it to seconds, so 86400000
                // becomes 86400.0 s.
                uint ms = obr.ReadULong();
                if (ms == uint.MaxValue) isValid = false;
                ushort wk = obr.ReadUShort();
                if (wk == ushort.MaxValue) isValid = false;
                gpsTime = new IXMETRA.GNSS.GPSTime(wk, 0.001 * ms);
                // Each SV block is read with the block length given in the header, so an SV class
                // can skip trailing bytes it does not decode.
                int numSVs = obr.ReadByte();
                byte blockLength = obr.ReadByte();

                for (int i = 0; i < numSVs; i++)
                {
                    SVInfoType sviBlock = new SVInfoType();
                    // SVs that report themselves unusable are dropped, but their bytes have still
                    // been consumed, so the next block stays aligned.
                    if (sviBlock.SetFrom(obr, blockLength))
                    {
                        svs.Add(sviBlock);
                    }
                }
            }
            catch (Exception ex)
            {
                // A truncated message ends the loop here; SVs already added are kept, and the
                // message still counts as valid if the time fields were good.
                System.Diagnostics.Trace.WriteLine("Exception processing " + typeof(SVInfoType).Name + " message: " + ex.Message);
            }

            // An invalid time discards every SV that was decoded, so callers never see SVs with an
            // unusable time.
            if (!isValid) Zero();

            // A valid message with no usable SVs still returns false.
            return (isValid && (svs.Count > 0));
        }
        #endregion
    }
}
