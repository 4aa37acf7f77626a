using System;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx {
    /// <summary>
    /// This message contains the GPS ionospheric delay compensation
    /// parameters.
    /// </summary>
    public class GPSIono : GPSInfo, ISeptentrioInfo {

        #region Identity
        public static string Type = "GPSIon";
        public static int Ident = 5893;
        public static Message Query = new Message(Type, true);
        #endregion

        #region Local Defs.
        private GPSTime toi;

        private double alpha0, alpha1, alpha2, alpha3;
        private double beta0, beta1, beta2, beta3;
        
        #endregion

        #region Public Interface
        /// <summary>
        /// Type constructor.
        /// </summary>
        public GPSIono()
            : base(Ident, Type, Type) {
            Zero();
        }
        /// <summary>
        /// Resets to zero.
        /// </summary>
        public void Zero() {
            toi = GPSTime.Zero;
            alpha0 = 0;
            alpha1 = 0;
            alpha2 = 0;
            alpha3 = 0;
            beta0 = 0;
            beta1 = 0;
            beta2 = 0;
            beta3 = 0;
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
                // An all-ones time marks it unknown. The rest is still read but then discarded.
                if (tow == uint.MaxValue) bad = false;
                ushort wn = binaryReader.ReadUShort();
                if (wn == ushort.MaxValue) bad = false;
                // The time of week is in milliseconds.
                toi = new GPSTime(wn, tow * 0.001);
                // Skips two bytes before the coefficients.
                binaryReader.ReadByte();
                binaryReader.ReadByte();
                TypeHolder<float> tempAlpha0 = binaryReader.ReadSingle();
                TypeHolder<float> tempAlpha1 = binaryReader.ReadSingle();
                TypeHolder<float> tempAlpha2 = binaryReader.ReadSingle();
                TypeHolder<float> tempAlpha3 = binaryReader.ReadSingle();
                TypeHolder<float> tempBeta0 = binaryReader.ReadSingle();
                TypeHolder<float> tempBeta1 = binaryReader.ReadSingle();
                TypeHolder<float> tempBeta2 = binaryReader.ReadSingle();
                TypeHolder<float> tempBeta3 = binaryReader.ReadSingle();
                // Each coefficient is read as a 4-byte float and widened to double.
                alpha0 = (float)tempAlpha0;
                alpha1 = (float)tempAlpha1;
                alpha2 = (float)tempAlpha2;
                alpha3 = (float)tempAlpha3;
                beta0 = (float)tempBeta0;
                beta1 = (float)tempBeta1;
                beta2 = (float)tempBeta2;
                beta3 = (float)tempBeta3;
            }
            catch (Exception) {
                bad = false;
            }
            // On failure every field is zeroed, so an old value never survives.
            if(!bad) Zero();
            return bad;
        }
        /// <summary>
        /// Updates iono.
        /// </summary>
        /// <param name="almIono">Iono to update.</param>
        /// <returns>If true then the operation succeeded.</returns>
        public bool Extract(IXMETRA.GNSS.GPSIono almIono) {
            almIono.ToI = TOI;
            almIono.Alpha0 = Alpha0;
            almIono.Alpha1 = Alpha1;
            almIono.Alpha2 = Alpha2;
            almIono.Alpha3 = Alpha3;
            almIono.Beta0 = Beta0;
            almIono.Beta1 = Beta1;
            almIono.Beta2 = Beta2;
            almIono.Beta3 = Beta3;
            return true;
        }
        /// <summary>
        /// Creates a new GPSIono structure from this object.
        /// </summary>
        /// <returns>A new GPSIono object or null if failed.</returns>
        public IXMETRA.GNSS.GPSIono GetIono() {
            IXMETRA.GNSS.GPSIono iono = new IXMETRA.GNSS.GPSIono();
            if (Extract(iono)) return iono;
            return null;
        }
        /// <summary>
        /// Gets the ToI.
        /// </summary>
        public GPSTime TOI {
            get { return toi; }
        }
        /// <summary>
        /// Gets the first polynomial coefficient.
        /// </summary>
        public double Alpha0 {
            get { return alpha0; }
        }
        /// <summary>
        /// Gets the second polynomial coefficient.
        /// </summary>
        public double Alpha1 {
            get { return alpha1; }
        }
        /// <summary>
        /// Gets the third polynomial coefficient.
        /// </summary>
        public double Alpha2 {
            get { return alpha2; }
        }
        /// <summary>
        /// Gets the fourth polynomial coefficient.
        /// </summary>
        public double Alpha3 {
            get { return alpha3; }
        }
        /// <summary>
        /// Gets the first model coefficient.
        /// </summary>
        public double Beta0 {
            get { return beta0; }
        }
        /// <summary>
        /// Gets the second model coefficient.
        /// </summary>
        public double Beta1 {
            get { return beta1; }
        }
        /// <summary>
        /// Gets the third model coefficient.
        /// </summary>
        public double Beta2 {
            get { return beta2; }
        }
        /// <summary>
        /// Gets the fourth model coefficient.
        /// </summary>
        public double Beta3 {
            get { return beta3; }
        }
        #endregion
    }
}
