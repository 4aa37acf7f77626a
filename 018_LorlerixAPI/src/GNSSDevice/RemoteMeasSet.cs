/*
 * Encode and Decode write and read one byte layout for a measurement epoch. Every field Encode
 * writes, Decode must read in the same order and width, or everything after it misaligns. Each
 * satellite record holds an Int32 id, the position flag, elevation and azimuth in radians, Int32
 * flags, then three flagged measurements; GLONASS adds a channel before each measurement. Each
 * measurement field is written even when absent, so its size never depends on the presence flags.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// The flat form of a measurement epoch as GNSSDeviceStub sends it to GNSSDeviceProxy: the GPS,
    /// GLONASS, Galileo, BeiDou and QZSS sets in turn, each its time and its satellites with their
    /// elevation, azimuth, flags and C/A, L1 and L2 measurements. A missing set goes as an empty one.
    /// </summary>
    internal static class RemoteMeasSet
    {
        /// <summary>
        /// A cycle slip is carried as its index in this array, so the array's order is part of the
        /// layout. A slip not in the array is written as -1 and read back as null.
        /// </summary>
        private static readonly CycleSlip[] slips = { CycleSlip.NoSlip, CycleSlip.PossibleSlip, CycleSlip.CarrierSlip };

        public static Bytes Encode(IGNSSMeasSet meas)
        {
            Bytes bytes = new Bytes();
            // Decode uses the same PC byte order.
            BinaryWriter writer = new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC);
            WritePRNSet(writer, meas.GPS);
            WriteGlonassSet(writer, meas.Glonass);
            WritePRNSet(writer, meas.Galileo);
            WritePRNSet(writer, meas.Beidou);
            WritePRNSet(writer, meas.QZSS);
            return bytes;
        }

        /// <summary>
        /// The epoch read back, or null when the bytes do not hold one.
        /// </summary>
        public static GNSSMeasSet Decode(Bytes bytes)
        {
            BinaryReader reader = new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC);
            GNSSMeasSet meas = new GNSSMeasSet();
            try
            {
                // Any failure while reading, including short data signalled by ReadQValue, makes
                // Decode return null instead of a partly filled set.
                ReadPRNSet(reader, meas.GPSSet);
                ReadGlonassSet(reader, meas.GlonassSet);
                ReadPRNSet(reader, meas.GalileoSet);
                ReadPRNSet(reader, meas.BeidouSet);
                ReadPRNSet(reader, meas.QZSSSet);
            }
            catch (Exception) { return null; }
            return meas;
        }

        private static void WritePRNSet(BinaryWriter writer, IGPSMeasSet set)
        {
            // A null set is written as week 0, 0.0 seconds and a count of 0, so Decode produces an
            // empty set at that time.
            int count = set == null ? 0 : set.SV.NmrSV;
            WriteTime(writer, set == null ? null : set.Time);
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                IGPSMeasSV sv = set.SV.GetSV(i);
                writer.Write(sv.PRN.Value);
                WriteSV(writer, sv.HasPosition, sv.Elev, sv.Azi, sv.Flags);
                // Signals go in CA, L1, L2 order, matching the frequency order ReadPRNSet uses.
                foreach (IGPSMeas signal in new[] { sv.CA, sv.L1, sv.L2 })
                {
                    writer.Write(signal != null);
                    if (signal != null)
                        WriteMeas(writer, signal);
                }
            }
        }

        private static void ReadPRNSet<TMeas>(BinaryReader reader, PRNMeasSet<TMeas> set) where TMeas : GPSMeas
        {
            set.SetTime(ReadTime(reader));
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                PRN prn = new PRN(reader.ReadInt32());
                bool hasPosition = reader.ReadBoolean();
                // Elevation and azimuth are read even when there is no position, to keep the
                // stream aligned.
                SAngle elev = SAngle.FromRadians(reader.ReadDouble());
                SAngle azi = SAngle.FromRadians(reader.ReadDouble());
                SVInfoFlags flags = (SVInfoFlags)reader.ReadInt32();
                if (hasPosition)
                    set.AddSV(prn, elev, azi);
                foreach (GPSFreqy freqy in new[] { GPSFreqy.CA, GPSFreqy.L1, GPSFreqy.L2 })
                {
                    if (reader.ReadBoolean())
                        ReadMeas(reader, set.AddMeas(prn, freqy));
                }
                // Flags are set last, once AddSV or AddMeas may have created the satellite. A
                // satellite with neither a position nor a signal is not found, and its flags are
                // dropped.
                int index = set.Find(prn);
                if (index >= 0)
                    ((GPSMeasSV)set.GetSV(index)).Flags = flags;
            }
        }

        private static void WriteGlonassSet(BinaryWriter writer, IGlonassMeasSet set)
        {
            int count = set == null ? 0 : set.SV.NmrSV;
            WriteTime(writer, set == null ? null : set.Time);
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                IGlonassMeasSV sv = set.SV.GetSV(i);
                writer.Write(sv.Slot.Value);
                WriteSV(writer, sv.HasPosition, sv.Elev, sv.Azi, sv.Flags);
                foreach (IGlonassMeas signal in new[] { sv.CA, sv.L1, sv.L2 })
                {
                    writer.Write(signal != null);
                    if (signal == null)
                        continue;
                    // The channel precedes the measurement; ReadGlonassSet passes it to AddFreq.
                    writer.Write(signal.Channel);
                    WriteMeas(writer, signal);
                }
            }
        }

        private static void ReadGlonassSet(BinaryReader reader, GlonassMeasSet set)
        {
            set.SetTime(ReadTime(reader));
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Slot slot = new Slot(reader.ReadInt32());
                bool hasPosition = reader.ReadBoolean();
                SAngle elev = SAngle.FromRadians(reader.ReadDouble());
                SAngle azi = SAngle.FromRadians(reader.ReadDouble());
                SVInfoFlags flags = (SVInfoFlags)reader.ReadInt32();
                if (hasPosition)
                    set.AddSV(slot, elev, azi);
                foreach (GlonassFrequency frequency in new[] { GlonassFrequency.CA, GlonassFrequency.L1, GlonassFrequency.L2 })
                {
                    if (!reader.ReadBoolean())
                        continue;
                    // The measurement is created for its channel, filled from the stream, then
                    // added to the set.
                    GlonassMeas meas = set.AddFreq(slot, frequency, reader.ReadInt32());
                    ReadMeas(reader, meas);
                    set.AddMeas(meas);
                }
                int index = set.Find(slot);
                if (index >= 0)
                    ((GlonassMeasSV)set.GetSV(index)).Flags = flags;
            }
        }

        private static void WriteTime(BinaryWriter writer, GPSTime time)
        {
            writer.Write(time == null ? 0 : time.Week);
            writer.Write(time == null ? 0.0 : time.Seconds);
        }

        private static GPSTime ReadTime(BinaryReader reader)
        {
            // Week then seconds, in the order WriteTime writes them.
            int week = reader.ReadInt32();
            return new GPSTime(week, reader.ReadDouble());
        }

        private static void WriteSV(BinaryWriter writer, bool hasPosition, SAngle elev, SAngle azi, SVInfoFlags flags)
        {
            writer.Write(hasPosition);
            // Angles travel as radians, matching SAngle.FromRadians on the reading side.
            writer.Write(elev.AsRadian.Value);
            writer.Write(azi.AsRadian.Value);
            writer.Write((int)flags);
        }

        private static void WriteMeas(BinaryWriter writer, IGNSSMeas meas)
        {
            writer.Write(meas.HasRange);
            meas.Range.WriteTo(writer);
            writer.Write(meas.HasSmoothRange);
            meas.SmoothRange.WriteTo(writer);
            writer.Write(meas.HasPhase);
            meas.Phase.WriteTo(writer);
            writer.Write(meas.HasDoppler);
            meas.Doppler.WriteTo(writer);
            writer.Write(meas.HasSNR);
            writer.Write(meas.SNR);
            writer.Write(meas.HasLockTime);
            writer.Write(meas.LockTime);
            writer.Write(meas.HasCycleSlip);
            // IndexOf gives -1 for a slip value not in the array.
            writer.Write(Array.IndexOf(slips, meas.CycleSlip));
        }

        private static void ReadMeas(BinaryReader reader, GNSSMeas meas)
        {
            // The value is read even when its flag is false, to stay aligned with WriteMeas.
            if (reader.ReadBoolean()) meas.SetRange(ReadQValue(reader)); else ReadQValue(reader);
            if (reader.ReadBoolean()) meas.SetSmoothRange(ReadQValue(reader)); else ReadQValue(reader);
            if (reader.ReadBoolean()) meas.SetPhase(ReadQValue(reader)); else ReadQValue(reader);
            if (reader.ReadBoolean()) meas.SetDoppler(ReadQValue(reader)); else ReadQValue(reader);
            bool hasSNR = reader.ReadBoolean();
            double snr = reader.ReadDouble();
            if (hasSNR) meas.SetSNR(snr);
            bool hasLockTime = reader.ReadBoolean();
            double lockTime = reader.ReadDouble();
            if (hasLockTime) meas.SetLockTime(lockTime);
            bool hasCycleSlip = reader.ReadBoolean();
            int slip = reader.ReadInt32();
            // Any index outside 0 to 2, such as -1, sets a null slip.
            if (hasCycleSlip) meas.SetCycleSlip(slip >= 0 && slip < slips.Length ? slips[slip] : null);
        }

        private static QValue ReadQValue(BinaryReader reader)
        {
            QValue value = new QValue();
            // A failed read is turned into an EndOfStreamException, which Decode catches.
            if (!value.ReadFrom(reader))
                throw new EndOfStreamException();
            return value;
        }
    }
}
