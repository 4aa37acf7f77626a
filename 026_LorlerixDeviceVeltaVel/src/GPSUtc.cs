using System;
using Lorlerix.APISupport;
using Lorlerix.API;
using IXMETRA.GNSS;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the VeltaVel receiver binary output message "GPSUTCB" and
    /// provides automatic generation for query messages. The message contents include
    /// UTC parameters.
    /// </summary>
    public class GPSUtc : GPSInfo, IWelterexInfo
    {
        public static string Type = "GPSUtc";    // Textual name of message, based on Novatel convention.
        public static int Ident = 8;    // Binary message number, based on Novatel convention.
        public static Message Query = new Message(Type, true); // Pre-defined (singleton) query message.

        private GPSTime toi;			// GPS reference time of the parameters.
        private double a0;			    // [s] UTC correction to time scale, constant term.
        private double a1;			    // [s/s] UTC correction to time scale, linear term.
        private int dtLS;			    // [s] Delta time due to leap seconds.
        private double tot;			    // [s] UTC reference time from beginning of GPS week.
        private int wnT;			    // Week number used to compute tot.
        private int wnLSF;			    // Week number where the leap second becomes valid.
        private int dn;				    // Day number where the leap second becomes valid.
        private int dtLSF;			    // [s] Delta time due to future leap seconds.
        public GPSUtc() : base(Ident, Type, Type)
        {
            Zero();
        }
        /// <summary>
        /// Reset members of the class for UTC parameters to default values.
        /// </summary>
        public void Zero()
        {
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
        /// Transfers information from Novatel UTC message. If an error is encountered, the function
        /// calls Zero to initialise the class to default values.
        /// </summary>
        /// <param name="message">Raw Novatel message</param>
        public virtual bool SetFrom(Message message)
        {
            // Fields are not cleared first, so they keep their previous values until each one is
            // overwritten below.
            bool rv = true;

            try
            {

                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);
                When = message.When;

                uint refTow = reader.ReadULong();
                // UInt32.MaxValue marks an unavailable reference time. Reading continues, and the
                // false result triggers Zero at the end.
                if (refTow == UInt32.MaxValue) rv = false;

                UInt16 refWeek = reader.ReadUShort();
                if (refWeek == UInt16.MaxValue) rv = false;

                // The reference time of week is in milliseconds, e.g. 604799000 ms becomes
                // 604799.0 s.
                toi = new GPSTime((int)refWeek, (double)refTow * 0.001);

                // The leapSeconds and A1i bytes are read only to advance the reader to the next
                // field.
                byte leapSeconds = reader.ReadByte();
                byte A1i = reader.ReadByte();
                // A1 is a 4-byte float on the wire and is widened to double when stored.
                TypeHolder<float> a1 = (float)reader.ReadSingle();
                TypeHolder<double> a0 = reader.ReadDouble();
                UInt32 t = reader.ReadULong();
                byte wnt = reader.ReadByte();
                sbyte dt = reader.ReadSByte();
                byte wnlsf = reader.ReadByte();
                byte dn = reader.ReadByte();
                sbyte dtlsf = reader.ReadSByte();

                // wnt and wnlsf are 8-bit week values (week modulo 256). They are expanded using
                // the full reference week, e.g. refWeek 2100 = 8*256 + 52.
                wnT = Number.ModuloSynchInt((int)refWeek, (int)wnt, 256);
                wnLSF = Number.ModuloSynchInt((int)refWeek, (int)wnlsf, 256);

                this.a0 = a0;
                this.a1 = a1;
                // tot is kept in seconds from the start of the week, as received.
                this.tot = t;
                this.dn = dn;
                this.dtLS = dt;
                this.dtLSF = dtlsf;

            }
            catch (Exception)
            {
                rv = false;
            }

            if (!rv) Zero();
            return rv;
        }

        /// <summary>
        /// Extracts UTC parameters previously obtained from a UTC message of the receiver.
        /// </summary>
        /// <param name="almUTC">[in,out] Receiver UTC parameters</param>
        /// <returns>True in all cases</returns>
        public bool Extract(UTC almUTC)
        {
            // Extract copies the current values even if no message has been decoded, so default
            // values pass through unchanged.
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
        /// Extracts UTC parameters previously obtained from a UTC message of the receiver. Returns null in the event of failure.
        /// </summary>
        /// <returns>Receiver UTC parameters or null</returns>
        public UTC GetUTC()
        {
            // Extract always returns true, so this method never returns null.
            UTC utc = new UTC();
            if (Extract(utc)) return utc;
            else return null;
        }

        public GPSTime TOI
        {
            get { return toi; }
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
