/*
 * Wraps a DOP value as position feature 106, giving it a type id, a description, default and clone
 * factories, and a fixed binary form. Every constructor creates the feature's own DOP instance,
 * and the copy constructors, SetValue and Copy fill that instance through DOP.Copy rather than
 * keeping the caller's object. ReadFrom and WriteTo use the same field order, so a written feature
 * reads back into an equal one.
 */
using System;
using System.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// Position feature with id 106 that carries the dilution of precision of the fix.
    /// </summary>
    public class DOPFeature : PositionFeature<DOP>
    {
        public const int DOP_ID = 106;
        public const string DOP_DESC = "Dilution of Precision";

        public DOPFeature() : base(new DOP()) { }

        /// <summary>
        /// Changing dop after this constructor has run does not change the feature, because the
        /// values are copied into the feature's own instance.
        /// </summary>
        public DOPFeature(DOP dop) : base(new DOP()) { Value.Copy(dop); }

        public DOPFeature(DOPFeature feature) : base(new DOP()) { Value.Copy(feature.Value); }

        /// <summary>
        /// The held DOP; setting it through its own methods changes the feature in place.
        /// </summary>
        public DOP DOP { get { return Value; } }

        public override int TypeID { get { return DOP_ID; } }
        public override string Description { get { return DOP_DESC; } }

        public override IPositionFeature CreateDefault() { return new DOPFeature(); }
        public override IPositionFeature Clone() { return new DOPFeature(this); }

        /// <summary>
        /// Unlike Copy and SetToDefault, this raises OnValueChanged after copying.
        /// </summary>
        public override void SetValue(DOP value)
        {
            Value.Copy(value);
            OnValueChanged();
        }

        public override void Copy(IPositionFeature toCopy)
        {
            // toCopy must be a DOPFeature; any other feature type throws InvalidCastException
            // here.
            Value.Copy(((DOPFeature)toCopy).Value);
        }

        public override void SetToDefault() { Value.Reset(); }

        /// <summary>
        /// Two booleans at one byte each, plus five doubles at eight bytes each: 2 + 40 = 42 bytes,
        /// matching WriteTo.
        /// </summary>
        public override int BytesRequired { get { return 2 + 5 * 8; } }

        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // All seven fields are read before Value is touched, so a short stream throws,
                // returns false and leaves Value as it was.
                bool isValid = reader.ReadBoolean();
                bool hdopOnly = reader.ReadBoolean();
                double gdop = reader.ReadDouble(), pdop = reader.ReadDouble(), hdop = reader.ReadDouble();
                double vdop = reader.ReadDouble(), tdop = reader.ReadDouble();
                // When the fix is invalid, the five doubles are read but discarded; in HDOP-only
                // mode only hdop is kept.
                if (!isValid)
                    Value.Reset();
                else if (hdopOnly)
                    Value.Set(hdop, true);
                else
                    Value.Set(gdop, pdop, hdop, vdop, tdop);
            }
            catch (Exception) { return false; }
            return true;
        }

        public override void WriteTo(BinaryWriter writer)
        {
            // The write order must stay the same as the read order in ReadFrom.
            writer.Write(Value.IsValid);
            writer.Write(Value.IsHDOPOnly);
            writer.Write(Value.GDOP);
            writer.Write(Value.PDOP);
            writer.Write(Value.HDOP);
            writer.Write(Value.VDOP);
            writer.Write(Value.TDOP);
        }
    }
}
