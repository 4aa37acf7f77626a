/*
 * Small position values (how a fix was made, geoid separation, a timed heading and a velocity)
 * that can be reset to defaults, copied and cloned, and all but Velocity turned into bytes and
 * back. FlatValue runs Encode and Decode through each subclass's WriteTo and ReadFrom, using a
 * reader or writer over Bytes in PC byte order, so each subclass only defines its field layout.
 * Each value keeps validity flags beside its data. WriteTo writes the flags first and then only
 * the fields they mark, and ReadFrom resets to defaults before reading those fields back in the
 * same order. Any exception while reading becomes a false result instead of propagating.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// Shared Encode/Decode over ReadFrom/WriteTo for the small position values below.
    /// </summary>
    public abstract class FlatValue : IFlattenable
    {
        /// <summary>
        /// Runs a full Encode on every read, so it costs as much as encoding the value.
        /// </summary>
        public int BytesRequired { get { return Encode().Length; } }

        public bool Decode(Bytes bytes)
        {
            // The result is whatever the subclass's ReadFrom reports: false if reading threw part
            // way.
            return ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            WriteTo(new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC));
            return bytes;
        }

        public abstract bool ReadFrom(BinaryReader reader);
        public abstract void WriteTo(BinaryWriter writer);
    }

    /// <summary>
    /// How a position was fixed. Each value carries a flag that it was set; SetToDefault clears
    /// them all.
    /// </summary>
    public class FixInfo : FlatValue, IFixInfo, IRegularClass<FixInfo>
    {
        /// <summary>
        /// Each field below pairs with a Has flag that its setter raises, and WriteTo writes the
        /// field only when that flag is set.
        /// </summary>
        int nmrSV;
        DateTime utc;
        bool isCurrent;
        Int16 mask;
        double hdop, pdop;
        Heading hdg;

        public FixInfo() { SetToDefault(); }

        public bool HasNmrSV { get; set; }
        public int NmrSV { get { return nmrSV; } set { nmrSV = value; HasNmrSV = true; } }
        public bool HasUTC { get; set; }
        /// <summary>
        /// Goes through SetUTC so that HasUTC is raised along with the time.
        /// </summary>
        public DateTime UTCTime { get { return utc; } set { SetUTC(value); } }
        public bool HasIsCurrent { get; private set; }
        public bool IsCurrent { get { return isCurrent; } set { isCurrent = value; HasIsCurrent = true; } }
        public bool HasMask { get; private set; }
        public Int16 Mask { get { return mask; } set { mask = value; HasMask = true; } }
        public bool HasDOP { get; private set; }
        /// <summary>
        /// HDOP and PDOP have no setters; only SetDOP and SetHDOP change them, and both raise
        /// HasDOP.
        /// </summary>
        public double HDOP { get { return hdop; } }
        public double PDOP { get { return pdop; } }
        public bool HasHeading { get; private set; }
        public Heading Hdg { get { return hdg; } }

        public PositionMode Mode { get; set; }
        public PositionService Service { get; set; }
        public PositionConstellation Constellation { get; set; }

        public void SetUTC(DateTime when) { utc = when; HasUTC = true; }
        public void SetDOP(double hdop, double pdop) { this.hdop = hdop; this.pdop = pdop; HasDOP = true; }
        /// <summary>
        /// Only the horizontal DOP is known; PDOP is left as it was.
        /// </summary>
        public void SetHDOP(double hdop) { this.hdop = hdop; HasDOP = true; }
        /// <summary>
        /// Clears both values and the flag; SetToDefault calls it.
        /// </summary>
        public void ResetDOP() { hdop = 0; pdop = 0; HasDOP = false; }
        /// <summary>
        /// A heading stored with valid false keeps its value but is left out by WriteTo.
        /// </summary>
        public void SetHeading(Heading heading, bool valid) { hdg = heading; HasHeading = valid; }

        public FixInfo CreateDefault() { return new FixInfo(); }
        public FixInfo Clone() { FixInfo f = new FixInfo(); f.Copy(this); return f; }
        object ICloneable.Clone() { return Clone(); }

        public void SetToDefault()
        {
            nmrSV = 0; HasNmrSV = false;
            utc = DateTime.MinValue; HasUTC = false;
            isCurrent = false; HasIsCurrent = false;
            mask = 0; HasMask = false;
            ResetDOP();
            hdg = new Heading(0.0); HasHeading = false;
            // Mode, Service and Constellation have no flags, so WriteTo writes them every time.
            Mode = PositionMode.NoPosition;
            Service = PositionService.Unknown;
            Constellation = PositionConstellation.NotApplicable;
        }

        public void Copy(FixInfo f)
        {
            nmrSV = f.nmrSV; HasNmrSV = f.HasNmrSV;
            utc = f.utc; HasUTC = f.HasUTC;
            isCurrent = f.isCurrent; HasIsCurrent = f.HasIsCurrent;
            mask = f.mask; HasMask = f.HasMask;
            hdop = f.hdop; pdop = f.pdop; HasDOP = f.HasDOP;
            hdg = f.hdg; HasHeading = f.HasHeading;
            Mode = f.Mode; Service = f.Service; Constellation = f.Constellation;
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Resetting first keeps fields that the incoming flags leave out from holding
                // values from before; fields read before a failure stay set.
                SetToDefault();
                // Flag bits: 1 NmrSV, 2 UTC, 4 IsCurrent, 8 Mask, 16 DOP, 32 heading; the reads
                // must follow the same order as the writes in WriteTo.
                byte flags = reader.ReadByte();
                Mode = (PositionMode)reader.ReadInt32();
                Service = (PositionService)reader.ReadInt32();
                Constellation = (PositionConstellation)reader.ReadInt32();
                if ((flags & 1) != 0) NmrSV = reader.ReadInt32();
                // Only ticks are carried, so the rebuilt DateTime has DateTimeKind.Unspecified.
                if ((flags & 2) != 0) SetUTC(new DateTime(reader.ReadInt64()));
                if ((flags & 4) != 0) IsCurrent = reader.ReadBoolean();
                if ((flags & 8) != 0) Mask = reader.ReadInt16();
                // Both DOPs are always present under bit 16, even when only SetHDOP set them,
                // because WriteTo writes the pair.
                if ((flags & 16) != 0) SetDOP(reader.ReadDouble(), reader.ReadDouble());
                if ((flags & 32) != 0) SetHeading(new Heading(reader.ReadDouble()), true);
            }
            catch (Exception) { return false; }
            return true;
        }

        public override void WriteTo(BinaryWriter writer)
        {
            // Example: with only HasNmrSV and HasDOP set, flags = 1 | 16 = 17, and the encoding is
            // 1 + 3×4 + 4 + 2×8 = 33 bytes.
            byte flags = (byte)((HasNmrSV ? 1 : 0) | (HasUTC ? 2 : 0) | (HasIsCurrent ? 4 : 0)
                | (HasMask ? 8 : 0) | (HasDOP ? 16 : 0) | (HasHeading ? 32 : 0));
            writer.Write(flags);
            writer.Write((int)Mode);
            writer.Write((int)Service);
            writer.Write((int)Constellation);
            if (HasNmrSV) writer.Write(nmrSV);
            if (HasUTC) writer.Write(utc.Ticks);
            if (HasIsCurrent) writer.Write(isCurrent);
            if (HasMask) writer.Write(mask);
            if (HasDOP) { writer.Write(hdop); writer.Write(pdop); }
            if (HasHeading) writer.Write(hdg.Value);
        }
    }

    /// <summary>
    /// Geoid-ellipsoid separation; invalid until Set.
    /// </summary>
    public class GeoidSeparation : FlatValue, IGeoidSeparation, IRegularClass<GeoidSeparation>
    {
        public GeoidSeparation() { SetToDefault(); }

        public bool IsValid { get; private set; }
        /// <summary>
        /// Stays 0 with GeoidModel.NotSet while IsValid is false.
        /// </summary>
        public double Separation { get; private set; }
        public GeoidModel GeoidModel { get; private set; }

        public void Set(double separation, GeoidModel model)
        {
            Separation = separation;
            GeoidModel = model;
            IsValid = true;
        }

        public GeoidSeparation CreateDefault() { return new GeoidSeparation(); }
        public GeoidSeparation Clone() { GeoidSeparation g = new GeoidSeparation(); g.Copy(this); return g; }
        object ICloneable.Clone() { return Clone(); }
        public void SetToDefault() { IsValid = false; Separation = 0; GeoidModel = GeoidModel.NotSet; }
        public void Copy(GeoidSeparation g) { IsValid = g.IsValid; Separation = g.Separation; GeoidModel = g.GeoidModel; }

        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                SetToDefault();
                // A leading false means nothing else follows, so an invalid separation encodes to
                // a single byte.
                if (reader.ReadBoolean())
                    Set(reader.ReadDouble(), (GeoidModel)reader.ReadInt32());
            }
            catch (Exception) { return false; }
            return true;
        }

        public override void WriteTo(BinaryWriter writer)
        {
            writer.Write(IsValid);
            if (IsValid) { writer.Write(Separation); writer.Write((int)GeoidModel); }
        }
    }

    /// <summary>
    /// The latest heading; Age is the seconds since it was set.
    /// </summary>
    public class HeadingInfo : FlatValue, IHeadingInfo, IRegularClass<HeadingInfo>
    {
        /// <summary>
        /// The UTC time of the last SetHeading; Age is measured from it.
        /// </summary>
        DateTime setAt;

        public HeadingInfo() { SetToDefault(); }

        public Heading Value { get; private set; }
        public bool IsValid { get; private set; }
        /// <summary>
        /// Example: a heading set 2.5 s ago gives Age 2.5; an invalid heading gives 0 whatever
        /// setAt holds.
        /// </summary>
        public double Age { get { return IsValid ? (DateTime.UtcNow - setAt).TotalSeconds : 0.0; } }

        public void SetHeading(Heading heading)
        {
            Value = heading;
            IsValid = true;
            setAt = DateTime.UtcNow;
        }

        public void Reset() { SetToDefault(); }
        public HeadingInfo CreateDefault() { return new HeadingInfo(); }
        public HeadingInfo Clone() { HeadingInfo h = new HeadingInfo(); h.Copy(this); return h; }
        object ICloneable.Clone() { return Clone(); }
        public void SetToDefault() { Value = new Heading(0.0); IsValid = false; setAt = DateTime.MinValue; }
        public void Copy(HeadingInfo h) { Value = h.Value; IsValid = h.IsValid; setAt = h.setAt; }

        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                SetToDefault();
                if (reader.ReadBoolean())
                {
                    SetHeading(new Heading(reader.ReadDouble()));
                    // SetHeading sets setAt to now, so this line has to follow it. It overwrites
                    // setAt with now minus the encoded age, so Age keeps growing on the reading
                    // side; for example, an encoded age of 4 gives setAt = now − 4 s.
                    setAt = DateTime.UtcNow - TimeSpan.FromSeconds(reader.ReadDouble());
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        public override void WriteTo(BinaryWriter writer)
        {
            writer.Write(IsValid);
            // The age is written as it stands at encoding time, not the absolute time it was set.
            if (IsValid) { writer.Write(Value.Value); writer.Write(Age); }
        }
    }

    /// <summary>
    /// Speed over ground and course made good; invalid until Set.
    /// </summary>
    public class Velocity : IVelocity
    {
        /// <summary>
        /// Velocity does not derive from FlatValue, so it has no byte form.
        /// </summary>
        public Velocity() { SetToDefault(); }
        /// <summary>
        /// Built with values, it is valid at once.
        /// </summary>
        public Velocity(double speed, Heading course) { Set(speed, course); }

        public bool IsValid { get; private set; }
        public double SpeedOverGround { get; private set; }
        public Heading CourseMadeGood { get; private set; }

        public void Set(double speed, Heading course)
        {
            SpeedOverGround = speed;
            CourseMadeGood = course;
            IsValid = true;
        }

        public IVelocity CreateDefault() { return new Velocity(); }
        public IVelocity Clone() { Velocity v = new Velocity(); v.Copy(this); return v; }
        object ICloneable.Clone() { return Clone(); }
        public void SetToDefault() { IsValid = false; SpeedOverGround = 0; CourseMadeGood = new Heading(0.0); }

        /// <summary>
        /// Accepts any IVelocity, so a clone or copy can come from another implementation.
        /// </summary>
        public void Copy(IVelocity v)
        {
            IsValid = v.IsValid;
            SpeedOverGround = v.SpeedOverGround;
            CourseMadeGood = v.CourseMadeGood;
        }

        public bool Equals(IVelocity other)
        {
            // Null gives false; speeds must match exactly as doubles, and course equality is left
            // to Heading.Equals.
            return other != null && IsValid == other.IsValid && SpeedOverGround == other.SpeedOverGround
                && CourseMadeGood.Equals(other.CourseMadeGood);
        }
    }
}
