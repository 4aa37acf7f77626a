using System;
using Lorlerix.APISupport;
using Lorlerix.API;
using IXMETRA.GNSS;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the VeltaVel receiver binary output message "IONUTCB" and
    /// provides automatic generation for query messages. The message contents includes Ionospheric Model and
    /// UTC parameters.
    /// </summary>
    public class IonUtc : GPSInfo, IWelterexInfo
    {
        public static string Type = "IonUtc";    // Textual name of message, based on Novatel convention.
        public static int Ident = 8;    // Binary message number, based on Novatel convention.
        public static Message Query = new Message(Type, true);  // Pre-defined (singleton) query message.

        private GPSTime toi;			// GPS Time of ionospheric, a-priori validity.
        private double alpha0;			// Alpha 0 is a vertical delay in seconds.
        private double alpha1;			// Alpha 1 is a vertical delay that varies linearly with GPS semi-circles.
        private double alpha2;			// Alpha 2 is a vertical delay that varies quadratically with GPS semi-circles.
        private double alpha3;			// Alpha 3 is a vertical delay that varies cubically with GPS semi-circles.
        private double beta0;			// Beta 0 is a period of the model in seconds.
        private double beta1;			// Beta 1 is the period of the model that varies linearly with GPS semi-circles.
        private double beta2;			// Beta 2 is the period of the model that varies quadratically with GPS semi-circles.
        private double beta3;			// Beta 3 is the period of the model that varies cubically with GPS semi-circles.
        private double a0;			    // [s] UTC correction to time scale, constant term.
        private double a1;			    // [s/s] UTC correction to time scale, linear term.
        private int dtLS;			    // [s] Delta time due to leap seconds.
        private double tot;			    // [s] UTC reference time from beginning of GPS week.
        private int wnT;			    // Week number used to compute tot.
        private int wnLSF;			    // Week number where the leap second becomes valid.
        private int dn;				    // Day number where the leap second becomes valid.
        private int dtLSF;			    // [s] Delta time due to future leap seconds.

        public IonUtc() : base(Ident, Type, Type)
        {
            Zero();
        }

        /// <summary>
        /// Reset members of the class for ionospheric and UTC parameters to default values.
        /// </summary>
        public void Zero()
        {
            toi = GPSTime.Zero;
            alpha0 = 0;
            alpha1 = 0;
            alpha2 = 0;
            alpha3 = 0;
            beta0 = 0;
            beta1 = 0;
            beta2 = 0;
            beta3 = 0;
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
        /// Transfers information from Novatel UTC message. If an error is encountered, the function
        /// calls Zero to initialise the class to default values.
        /// </summary>
        /// <param name="message">Raw Novatel message</param>
        public virtual bool SetFrom(Message message)
        {
            bool rv = true;

            try
            {

                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);
                When = message.When;

                // The eight ionospheric coefficients are 8-byte doubles, in the order
                // alpha0..alpha3 then beta0..beta3.
                TypeHolder<double> Alpha0 = reader.ReadDouble();
                TypeHolder<double> Alpha1 = reader.ReadDouble();
                TypeHolder<double> Alpha2 = reader.ReadDouble();
                TypeHolder<double> Alpha3 = reader.ReadDouble();
                TypeHolder<double> Beta0 = reader.ReadDouble();
                TypeHolder<double> Beta1 = reader.ReadDouble();
                TypeHolder<double> Beta2 = reader.ReadDouble();
                TypeHolder<double> Beta3 = reader.ReadDouble();
                // The reference week is a 32-bit value, and UInt32.MaxValue marks it unavailable;
                // a false result triggers Zero at the end.
                UInt32 refWeeks = reader.ReadULong();
                if (refWeeks == UInt32.MaxValue) rv = false;
                UInt32 refTow = reader.ReadULong();
                if (refTow == UInt32.MaxValue) rv = false;
                    
                // toi takes its week from the payload but its time of week from message.tow,
                // converted from milliseconds to seconds. refTow is stored into tot below.
                toi = new GPSTime((int)refWeeks, (double)message.tow * 0.001);

                TypeHolder<double> A0 = reader.ReadDouble();
                TypeHolder<double> A1 = reader.ReadDouble();

                // These two 32-bit values are stored below as wnLSF and dn respectively.
                UInt32 t = reader.ReadULong();
                UInt32 wn = reader.ReadULong();
                // The two leap-second deltas are signed 32-bit values.
                TypeHolder<int> dt = reader.ReadLong();
                TypeHolder<int> dtlsf = reader.ReadLong();

                alpha0 = Alpha0;
                alpha1 = Alpha1;
                alpha2 = Alpha2;
                alpha3 = Alpha3;
                beta0 = Beta0;
                beta1 = Beta1;
                beta2 = Beta2;
                beta3 = Beta3;
                // wnT is stored as the full 32-bit week, with no modulo expansion as is done in
                // GPSUtc.
                wnT = (int)refWeeks;
                a0 = A0;
                a1 = A1;
                tot = refTow;
                wnLSF = (int)t;
                dn = (int)wn;
                dtLS = dt;
                dtLSF = dtlsf;
            }
            catch (Exception)
            {
                rv = false;
            }

            if (!rv) Zero();
            return rv;
        }

        /// <summary>
        /// Extracts ionospheric parameters previously obtained from an IONUTCB message of the receiver.
        /// </summary>
        /// <param name="almIono">[in,out] Receiver ionospheric parameters</param>
        /// <returns>True in all cases</returns>
        public bool Extract(GPSIono almIono)
        {
            // Current values are copied even before any decode, so default values can pass through
            // unchanged.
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
        /// Extracts UTC parameters previously obtained from a UTC message of the receiver.
        /// </summary>
        /// <param name="almUtc">[in,out] Receiver UTC parameters</param>
        /// <returns>True in all cases</returns>
        public bool Extract(UTC almUtc)
        {
            almUtc.ToI = TOI;
            almUtc.A0 = A0;
            almUtc.A1 = A1;
            almUtc.DtLS = DtLS;
            almUtc.ToT = Tot;
            almUtc.WnT = WnT;
            almUtc.WnLSF = WnLSF;
            almUtc.Dn = Dn;
            almUtc.DtLSF = DtLSF;

            return true;
        }

        /// <summary>
        /// Extracts ionospheric parameters previously obtained from an IONUTCB message of the receiver. Returns null in the event of failure.
        /// </summary>
        /// <returns>Receiver ionospheric parameters or null</returns>
        public GPSIono GetIono()
        {
            // Extract always returns true, so this method never returns null; the same holds for
            // GetUtc.
            GPSIono iono = new GPSIono();
            if (Extract(iono)) return iono;
            else return null;
        }

        /// <summary>
        /// Extracts UTC parameters previously obtained from a UTC message of the receiver. Returns null in the event of failure.
        /// </summary>
        /// <returns>Receiver UTC parameters or null</returns>
        public UTC GetUtc()
        {
            UTC utc = new UTC();
            if (Extract(utc)) return utc;
            else return null;
        }

        public GPSTime TOI
        {
            get { return toi; }
        }

        public double Alpha0
        {
            get { return alpha0; }
        }

        public double Alpha1
        {
            get { return alpha1; }
        }

        public double Alpha2
        {
            get { return alpha2; }
        }

        public double Alpha3
        {
            get { return alpha3; }
        }

        public double Beta0
        {
            get { return beta0; }
        }

        public double Beta1
        {
            get { return beta1; }
        }

        public double Beta2
        {
            get { return beta2; }
        }

        public double Beta3
        {
            get { return beta3; }
        }

        public double A0
        {
            get { return a0; }
        }

        public double A1
        {
            get { return a1; }
        }

        public int DtLS
        {
            get { return dtLS; }
        }

        public double Tot
        {
            get { return tot; }
        }

        public int WnT
        {
            get { return wnT; }
        }

        public int WnLSF
        {
            get { return wnLSF; }
        }

        public int Dn
        {
            get { return dn; }
        }

        public int DtLSF
        {
            get { return dtLSF; }
        }
    }
}
