/*
 * Holds one GLONASS navigation block read from a binary message body and turns it into a GLONASS
 * ephemeris object. SetFrom accepts only a non-query message of this type and reads the fields in
 * the order they follow in the body, in PC byte order. Because that order is the layout, moving
 * one read shifts every later field. GetEphemeride maps the stored fields onto the ephemeris's
 * slot, time, status, position and clock parts, and GetGlonassEphemeride wraps that call, giving
 * null when the day number is zero.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class GloNav : Lorlerix.API.GPSInfo, ISeptentrioInfo
    {
        public static string Type = "GloNav";

        /// <summary>
        /// Registered in MessageTypeList, so a block with this ID gets the type name "GloNav" and
        /// DecodeMessage creates this class for it.
        /// </summary>
        public static int Ident = 4004; // NON-STANDARD

        /// <summary>
        /// A query message whose Encode builds an exeSBFOnce request naming "GloNav".
        /// </summary>
        public static Message Query = new Message(Type, true);

        /// <summary>
        /// GPS time, milliseconds
        /// </summary>
        uint tow;
        ushort wnc;
        byte SVID;
        byte FreqNr;
        /// <summary>
        /// Held as TypeHolder so IsValid can compare each value with the sentinel for its type.
        /// </summary>
        TypeHolder<double> X;
        TypeHolder<double> Y;

        TypeHolder<double> Z;
        TypeHolder<float> Dx;
        TypeHolder<float> Dy;
        TypeHolder<float> Dz;
        TypeHolder<float> Ddx;
        TypeHolder<float> Ddy;
        TypeHolder<float> Ddz;
        TypeHolder<float> gamma;
        TypeHolder<float> tau;
        TypeHolder<float> dtau;
        uint t_oe;
        ushort WN_toe;
        byte P1;
        byte P2;
        byte E;
        byte B;
        ushort tb;
        byte M;
        byte P;
        byte l;
        byte P4;
        ushort N_T;
        ushort F_T;

        public GloNav()
            : base(Ident, Type, Type)
        {
            Zero();
        }

        public void Zero()
        {
            tow = 0;
            wnc = 0;
            SVID = 0;
            FreqNr = 0;
            X = new TypeHolder<double>();
            Y = new TypeHolder<double>();
            Z = new TypeHolder<double>();
            Dx = 0.0f;
            Dy = 0.0f;
            Dz = 0.0f;
            Ddx = 0.0f;
            Ddy = 0.0f;
            Ddz = 0.0f;
            gamma = 0.0f;
            tau = 0.0f;
            dtau = 0.0f;
            t_oe = 0;
            WN_toe = 0;
            P1 = 0;
            P2 = 0;
            E = 0;
            B = 0;
            tb = 0;
            M = 0;
            P = 0;
            l = 0;
            P4 = 0;
            N_T = 0;
            F_T = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            Zero();

            if (message.IsQuery)
                return false;

            if (message.GetType() != Type)
                return false;

            bool valid = true;

            try
            {
                IXMETRA.IO.Bytes msg = message.Data;
                BytesReader source = new BytesReader(msg);
                OrderedBinaryReader stream = new OrderedBinaryReader(source, ByteOrder.PC);

                base.When = message.When;

                tow = stream.ReadULong();
                // An all-ones time of week or week number marks the block as unusable; reading
                // still goes on, and Zero clears everything afterwards.
                if (tow == uint.MaxValue)
                    valid = false;

                wnc = stream.ReadUShort();
                if (wnc == ushort.MaxValue)
                    valid = false;

                SVID = stream.ReadByte();
                FreqNr = stream.ReadByte();
                X = stream.ReadDouble();
                Y = stream.ReadDouble();
                Z = stream.ReadDouble();
                Dx = stream.ReadSingle();
                Dy = stream.ReadSingle();
                Dz = stream.ReadSingle();
                Ddx = stream.ReadSingle();
                Ddy = stream.ReadSingle();
                Ddz = stream.ReadSingle();
                gamma = stream.ReadSingle();
                tau = stream.ReadSingle();
                dtau = stream.ReadSingle();
                t_oe = stream.ReadULong();
                WN_toe = stream.ReadUShort();
                P1 = stream.ReadByte();
                P2 = stream.ReadByte();
                E = stream.ReadByte();
                B = stream.ReadByte();
                tb = stream.ReadUShort();
                M = stream.ReadByte();
                P = stream.ReadByte();
                l = stream.ReadByte();
                P4 = stream.ReadByte();
                N_T = stream.ReadUShort();
                F_T = stream.ReadUShort();
            }
            catch (Exception)
            {
                // A read failure marks the block as not decoded, and the fields read before the
                // failure are cleared.
                valid = false;
            }

            // Clears the fields both after a sentinel and after a read failure, so a false result
            // never leaves partial data.
            if (!valid)
                Zero();
            return valid;
        }

        public bool GetEphemeride(GlonassEphemeride ephem)
        {
            ephem.SetToDefault();
            // Device numbers 38 to 61 become slots 1 to 24: SVID 38 gives slot 1, which matches
            // IDOffset's GLONASS range.
            ephem.SetSlot(new Slot(SVID - 37));

            // tow is in milliseconds, so 345600000 becomes 345600.0 seconds into week wnc.
            GPSTime t = new GPSTime((int)wnc, 0.001*tow);
            ephem.SetGPSTime(t);

            GlonassStatus s = new GlonassStatus();

            // The frequency number carries an offset of 8: FreqNr 1 gives channel -7, FreqNr 8
            // gives channel 0.
            s.Channel = FreqNr - 8;
            s.BN = (int)B;
            s.P1 = (int)P1;
            s.P2 = (int)P2;

            ephem.SetStatus(s);

            GlonassPosn p = new GlonassPosn();

            p.DayNo = (int)N_T;
            p.Tk = t.TimeOfDay.Seconds;
            // tb counts minutes, so 15 becomes 900 seconds.
            p.Tb = (double)tb * 60.0;

            p.Position = new IXMETRA.Coord.ECEF(X, Y, Z);
            p.Velocity = new IXMETRA.Coord.ECEF(Dx, Dy, Dz);
            p.Acceleration = new IXMETRA.Coord.ECEF(Ddx, Ddy, Ddz);
            p.En = (int)E;

            ephem.SetPosn(p);

            GlonassClock c = new GlonassClock();

            c.Gamma = gamma;
            c.Tau = tau;

            ephem.SetClock(c);

            // The ephemeris is already filled when false is returned; only the day number decides
            // the result.
            if (p.DayNo == 0)
                return false;

            return true;
        }

        public IGlonassEphemeride GetGlonassEphemeride()
        {
            // Returns the filled ephemeris only when GetEphemeride reports a non-zero day number.
            GlonassEphemeride e = new GlonassEphemeride();

            if (GetEphemeride(e))
                return e;
            else
                return null;
        }

    }
}
