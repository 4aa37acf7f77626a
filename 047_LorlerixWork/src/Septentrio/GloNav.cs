/*
 * Holds one GLONASS navigation record decoded from a receiver message. SetFrom reads the fields
 * one after another from the message data, so the order of the reads is the wire layout. Zero
 * clears every field before each parse and again on failure, so a rejected record never keeps
 * partial values.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
	public class GloNav : GPSInfo, ISeptentrioInfo
	{
        #region Public Constants

        public static readonly string Type = "GloNav";
        public static readonly int    Ident = 4004;
        public GloNav() : base(Type) { }

        #endregion

        #region Private Member Variables


        private uint tow;
        private ushort wnc;
        private byte SVID;
        private byte FreqNr;
        private readonly ValidDouble X;
        private readonly ValidDouble Y; 
        private readonly ValidDouble Z; 
        private readonly ValidFloat Dx;
        private readonly ValidFloat Dy; 
        private readonly ValidFloat Dz; 
        private readonly ValidFloat Ddx;
        private readonly ValidFloat Ddy; 
        private readonly ValidFloat Ddz; 
        private readonly ValidFloat gamma;
        private readonly ValidFloat tau;
        private readonly ValidFloat dtau; 
        private uint t_oe; 
        private ushort WN_toe;
        private byte P1, P2, E, B;
        private ushort tb;
        private byte M;
        private byte P;
        private byte l;
        private byte P4;
        private ushort N_T;
        private ushort F_T;
        #endregion

        #region ISeptentrioInfo Implementation

        /// <summary>
        /// ValidDouble.Reset and op_Assign(0.0f) both store zero, so after this every field reads
        /// as 0.
        /// </summary>
        public void Zero()
        {
            tow = 0;
            wnc = 0;
            SVID = 0;
            FreqNr = 0;
            X.Reset();
            Y.Reset();
            Z.Reset();
            Dx.op_Assign(0.0f);
            Dy.op_Assign(0.0f);
            Dz.op_Assign(0.0f);
            Ddx.op_Assign(0.0f);
            Ddy.op_Assign(0.0f);
            Ddz.op_Assign(0.0f);
            gamma.op_Assign(0.0f);
            tau.op_Assign(0.0f);
            dtau.op_Assign(0.0f);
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

        /// <summary>
        /// Returns false without reading for a query or a message of another type. A time-of-week
        /// or week value at its type maximum marks the record unavailable and sets ok to false.
        /// Reading still runs to the end, and then Zero discards everything. A short buffer makes
        /// the reader throw, which is caught and also yields false.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            Zero();
            OrderedBinaryReader reader = null;
            if (message.IsQuery)
                return false;
            if (message.GetType() != Type)
                return false;
            bool ok = true;
            try
            {
                Bytes data = message.Data;
                BytesReader brdr = new BytesReader(data);
                // PC byte order applies to every multi-byte field, and the using block disposes
                // the reader when parsing ends.
                using (reader = new OrderedBinaryReader(brdr, ByteOrder.PC))
                {
                    // Obtain the actual time the message was received at
                    When = message.When;
                    // Each read consumes the next bytes, so reordering or dropping a read shifts
                    // every later field.
                    tow = reader.ReadULong();
                    if (tow == uint.MaxValue)
                        ok = false;
                    wnc = reader.ReadUShort();
                    if (wnc == ushort.MaxValue)
                        ok = false;  
                    SVID = reader.ReadByte();
                    FreqNr = reader.ReadByte();
                    X.op_Assign(reader.ReadDouble());
                    Y.op_Assign(reader.ReadDouble());
                    Z.op_Assign(reader.ReadDouble());
                    Dx.op_Assign(reader.ReadSingle());
                    Dy.op_Assign(reader.ReadSingle());
                    Dz.op_Assign(reader.ReadSingle());
                    Ddx.op_Assign(reader.ReadSingle());
                    Ddy.op_Assign(reader.ReadSingle());
                    Ddz.op_Assign(reader.ReadSingle());
                    gamma.op_Assign(reader.ReadSingle());
                    tau.op_Assign(reader.ReadSingle());
                    dtau.op_Assign(reader.ReadSingle());
                    t_oe = reader.ReadULong();
                    WN_toe = reader.ReadUShort();
                    P1 = reader.ReadByte();
                    P2 = reader.ReadByte();
                    E = reader.ReadByte();
                    B = reader.ReadByte();
                    tb = reader.ReadUShort();
                    M = reader.ReadByte();
                    P = reader.ReadByte();
                    l = reader.ReadByte();
                    P4 = reader.ReadByte();
                    N_T = reader.ReadUShort();
                    F_T = reader.ReadUShort();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                ok = false;
            }
            if (!ok)
                Zero();
            return ok;
        }

        #endregion
    }
}
