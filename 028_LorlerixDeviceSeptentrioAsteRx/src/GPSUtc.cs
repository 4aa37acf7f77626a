using System;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx {
    /// <summary>
    /// This message contains the GPS - UTC time offset parameters.
    /// </summary>
    public class GPSUtc : GPSInfo, ISeptentrioInfo {

        #region Identity
        public static string Type = "GPSUtc";
        public static int Ident = 5894;
        public static Message Query = new Message(Type, true);
        #endregion

        #region Local Defs.
        private GPSTime toi;

        private double a0;
        private double a1;
        private int dtLS;
        private double tot;
        private int wnT;
        private int wnLSF;
        private int dn;
        private int dtLSF;
        
        #endregion

        #region Public Interface
        /// <summary>
        /// Type constructor.
        /// </summary>
        public GPSUtc()
            : base(Ident, Type, Type) {
            Zero();
        }
        /// <summary>
        /// Resets to zero.
        /// </summary>
        public void Zero() {
            toi = GPSTime.Zero;
            a0 = 0;
            a1 = 0;
            dtLS = 0;
            tot = 0;
            wnT = 0;
            wnLSF = 0;
            dn = 0;
            dtLSF = 0;
        }
        /// <summary>
        /// Called to set this object fromo wire format.
        /// </summary>
        /// <param name="message">Source for data.</param>
        public virtual bool SetFrom(Message message) {
            // A query, or a block of another type, is refused and leaves every field zeroed.
            if (message.IsQuery || message.GetType() != Type) {
                Zero();
                return false;
            }
            // True means success, despite the name.
            bool bad = true;
            try {
                Bytes bytes = message.Data;
                BytesReader reader = new BytesReader(bytes);
                OrderedBinaryReader binaryReader = new OrderedBinaryReader(reader, ByteOrder.PC);
                // read main part of message
                When = message.When;
                uint tow = binaryReader.ReadULong();
                // An all-ones time marks it unknown, and the result is then discarded.
                if (tow == uint.MaxValue) bad = false;
                ushort wn = binaryReader.ReadUShort();
                if (wn == ushort.MaxValue) bad = false;
                toi = new GPSTime(wn, tow * 0.001);
                // Skips two bytes before the parameters.
                binaryReader.ReadByte();
                binaryReader.ReadByte();
                // A1 is a 4-byte float read before the 8-byte A0 double; this order must match the
                // wire.
                TypeHolder<float> tempA1 = binaryReader.ReadSingle();
                TypeHolder<double> tempA0 = binaryReader.ReadDouble();
                uint tempTot = binaryReader.ReadULong();
                byte tempWN = binaryReader.ReadByte();
                sbyte tempLS = binaryReader.ReadSByte();
                byte tempWNLSF = binaryReader.ReadByte();
                byte tempDN = binaryReader.ReadByte();
                sbyte tempdtLSF = binaryReader.ReadSByte();
                // The reference week and leap second week arrive as 8 bits, so they are aligned to
                // the full week of this message modulo 256.
                wnT = Number.ModuloSynchInt((int)wn, (int)tempWN, 256);
                wnLSF = Number.ModuloSynchInt((int)wn, (int)tempWNLSF, 256);
                a0 = (double)tempA0;
                a1 = (float)tempA1;
                tot = tempTot;
                dn = tempDN;
                dtLS = tempLS;
                dtLSF = tempdtLSF;
            }
            catch (Exception) {
                bad = false;
            }
            // On failure every field is zeroed.
            if (!bad) Zero();
            return bad;
        }
        /// <summary>
        /// Updates utc.
        /// </summary>
        /// <param name="almUTC">Structure to update.</param>
        /// <returns>If true then the operation succeeded.</returns>
        public bool Extract(IXMETRA.GNSS.UTC almUTC) {
            almUTC.ToI = TOI;
            almUTC.A0 = A0;
            almUTC.A1 = A1;
            almUTC.ToT = Tot;
            almUTC.WnT = WnT;
            almUTC.WnLSF = WnLSF;
            almUTC.Dn = Dn;
            almUTC.DtLS = DtLS;
            almUTC.DtLSF = DtLSF;
            return true;
        }
        /// <summary>
        /// Creates a new UTC structure from this object.
        /// </summary>
        /// <returns>A new UTC object or null if failed.</returns>
        public IXMETRA.GNSS.UTC GetUTC() {
            IXMETRA.GNSS.UTC utc = new IXMETRA.GNSS.UTC();
            if (Extract(utc)) return utc;
            return null;
        }
        /// <summary>
        /// Gets the ToI.
        /// </summary>
        public GPSTime TOI {
            get { return toi; }
        }
        /// <summary>
        /// Gets the A0 polynomial constant.
        /// </summary>
        public double A0 {
            get { return a0; }
        }
        /// <summary>
        /// Gets the A1 polynomial constant.
        /// </summary>
        public double A1 {
            get { return a1; }
        }
        /// <summary>
        /// Gets the parameters which defines current DT LS
        /// </summary>
        public int DtLS {
            get { return dtLS; }
        }
        /// <summary>
        /// Gets the reference time for UTC data.
        /// </summary>
        public double Tot {
            get { return tot; }
        }
        /// <summary>
        /// Gets the Actual full week number of the almanac.
        /// </summary>
        public int WnT {
            get { return wnT; }
        }
        /// <summary>
        /// Gets the Actual full week number of the leap second time.
        /// </summary>
        public int WnLSF {
            get { return wnLSF; }
        }
        /// <summary>
        /// Gets the Day number of the leap second time
        /// counted from the end of the almanac WN.
        /// </summary>
        public int Dn {
            get { return dn; }
        }
        /// <summary>
        /// Gets Time difference due to leap seconds
        /// after the leap second time.
        /// </summary>
        public int DtLSF {
            get { return dtLSF; }
        }
        #endregion
    }
}
