using System;
using System.IO;

using IXMETRA;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// PositionFeature that stores a UKOOAStatistics
    /// </summary>
    /// <seealso>Lorlerix.API.UKOOAFeature</seealso>
    public class UKOOAFeature : PositionFeature<UKOOAStatistics>
    {
        /// <see cref="PositionFeature.TypeID"/>
        public const int UKOOA_ID = 107;

        /// <summary>
        /// Initialise the feature to a default value, specifically UKOOAStatistics()
        /// </summary>
        /// <seealso cref="UKOOAStatistics.Empty"/>
        public UKOOAFeature() : base(new UKOOAStatistics()) { }

        /// <summary>
        /// Initialise the feature with the specified ukooa
        /// </summary>
        /// <param name="ukooa">UKOOA that will be referenced by the feature</param>
        public UKOOAFeature(UKOOAStatistics ukooa) : base(new UKOOAStatistics()) { SetValue(ukooa); }

        /// <summary>
        /// Initialise the feature to an exact copy of the supplied UKOOAFeature
        /// </summary>
        /// <param name="ukooa">UKOOAFeature to copy</param>
        /// <seealso cref="Copy"/>
        public UKOOAFeature(IPositionFeature ukooa) : base(new UKOOAStatistics()) { Copy(ukooa); }

        // A unique identifier for added functionality
        /// <see cref="PositionFeature.TypeID"/>
        public override int TypeID { get { return UKOOA_ID; } }

        /// <see cref="PositionFeature.Description"/>
        public override String Description { get { return "UKOOA Statistics"; } }

        /// <summary>
        /// Create a new default UKOOAFeature
        /// </summary>
        /// <returns>New default UKOOAFeature, Value = UKOOAStatistics()</returns>
        public override IPositionFeature CreateDefault() { return new UKOOAFeature(); }

        /// <summary>
        /// Create a new UKOOAFeature
        /// </summary>
        /// <returns>New UKOOAFeature copied from this one, Value is cloned, not referenced</returns>
        public override IPositionFeature Clone() { return new UKOOAFeature(this); }

        /// <summary>
        /// Copy the state of the supplied feature into this feature
        /// </summary>
        /// <param name="toCopy">UKOOAFeature to copy</param>
        public override void Copy(IPositionFeature toCopy)
        {
            try
            {
                // A feature of another type makes this cast throw InvalidCastException, which the
                // catch below does not handle, so the caller sees it.
                UKOOAFeature copyFrom = (UKOOAFeature)toCopy;               // Cast to our own type

                // Clones rather than references the source value, so later changes to either
                // feature stay independent.
                Value = copyFrom.Value.Clone();
            }
            catch (PositionFeature<UKOOAStatistics>.Exception) { }
        }

        /// <see cref="PositionFeature.SetToDefault"/>
        public override void SetToDefault()
        {
            // Resets the held statistics in place, so anyone holding Value sees the reset, then
            // raises the change event.
            Value.SetToDefault();
            OnValueChanged();
        }

        /// <see cref="PositionFeature.BytesRequired"/>
        public override int BytesRequired
        {
            // Storage size comes entirely from the statistics object itself.
            get { return Value.BytesRequired; }             // Maximum necessary bytes
        }

        /// <see cref="PositionFeature.ReadFrom"/>
        public override bool ReadFrom(BinaryReader reader)
        {
            return Value.ReadFrom(reader);
        }

        /// <see cref="PositionFeature.WriteTo"/>
        public override void WriteTo(BinaryWriter writer)
        {
            Value.WriteTo(writer);
        }
    }

    // *************************************************************************************************************
    // *************************************************************************************************************
    // *************************************************************************************************************
    // *************************************************************************************************************
    // *************************************************************************************************************


    /// <summary>
    /// PositionFeature that stores a Velocity
    /// </summary>
    /// <remarks>
    /// Binary storage: 1 byte for valid/not valid, then 2 singles (Speed*Heading) if valid
    /// </remarks>
    public class VelocityFeature : PositionFeature<Velocity>
    {
        #region Constructors
        /// <see cref="PositionFeature.TypeID"/>
        public const int VelocityID = 103;              // A unique identifier for added functionality

        #endregion

        #region PositionFeature implementation

        /// <see cref="PositionFeature.TypeID"/>
        public override int TypeID { get { return VelocityID; } }

        /// <see cref="PositionFeature.Description"/>
        public override String Description { get { return "Velocity"; } }

        /// <summary>
        /// Initialise the feature to a default value, specifically Velocity()
        /// </summary>
        public VelocityFeature() : base(new Velocity()) { }

        /// <summary>
        /// Initialise the feature with the specified velocity
        /// </summary>
        /// <param name="vel">IVelocity that will be copied into a new Velocity held by the feature</param>
        public VelocityFeature(IVelocity vel) : base(new Velocity()) { SetVelocity(vel); }

        /// <summary>
        /// Set the velocity in the object, and fire the ValueChanged event.
        /// </summary>
        /// <param name="velocity">The velocity to copy</param>
        public void SetVelocity(IVelocity velocity)
        {
            // Copies the fields into the existing Velocity instead of replacing it, so references
            // to Value stay live and only the event signals the change.
            Value.Copy(velocity);
            OnValueChanged();
        }

        /// <summary>
        /// Gets/Sets the velocity stored by this feature.
        /// </summary>
        public IVelocity Velocity
        {
            get { return Value; }
            set { SetVelocity(value); }
        }

        /// <summary>
        /// Create a new default VelocityFeature
        /// </summary>
        /// <returns>New default VelocityFeature, Value = Velocity()</returns>
        public override IPositionFeature CreateDefault() { return new VelocityFeature(); }

        /// <summary>
        /// Create a new VelocityFeature
        /// </summary>
        /// <returns>New VelocityFeature copied from this one, Value is cloned, not referenced</returns>
        public override IPositionFeature Clone() { return new VelocityFeature(this.Velocity); }

        /// <summary>
        /// Copy the state of the supplied feature into this feature
        /// </summary>
        /// <param name="toCopy">VelocityFeature to copy</param>
        public override void Copy(IPositionFeature toCopy)
        {
            // Throws InvalidCastException when given a feature of a different type; there is no
            // guard here.
            VelocityFeature copyFrom = (VelocityFeature)toCopy;          // Cast to our own type
            this.SetVelocity(copyFrom.Velocity);                         // Copy Velocity in and fire the event
        }

        /// <see cref="PositionFeature.SetToDefault"/>
        public override void SetToDefault()
        {
            this.Velocity.SetToDefault();
            OnValueChanged();
        }

        /// <see cref="PositionFeature.BytesRequired"/>
        public override int BytesRequired
        {
            get
            {
                // Size depends on validity: an invalid velocity needs 1 byte, a valid one 1 + 4 +
                // 4 = 9 bytes, matching WriteTo.
                int bytesRequired = 1;              // 1 byte for valid/not valid
                if (Value.IsValid) bytesRequired += 8;
                return bytesRequired;       // 1 for whether valid, then velocity (2 single) if valid
            }
        }

        /// <see cref="PositionFeature.ReadFrom"/>
        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Layout must mirror WriteTo: a bool flag, then speed and heading as 4-byte
                // singles only when the flag is true.
                bool hasData = reader.ReadBoolean();
                if (!hasData) Value.SetToDefault();
                else
                {
                    // Values were stored as float, so they come back with single precision, not
                    // the original double.
                    double speed = reader.ReadSingle();
                    double heading = reader.ReadSingle();
                    Value.Copy(new Velocity(speed, new Heading(heading)));
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <see cref="PositionFeature.WriteTo"/>
        public override void WriteTo(BinaryWriter writer)
        {
            writer.Write(Value.IsValid);                        // 1 byte for whether valid or not
            if (Value.IsValid)
            {
                // Narrowed to float to fit the 4-byte field read back by ReadFrom.
                writer.Write((float)Value.SpeedOverGround);
                writer.Write((float)Value.CourseMadeGood.Value);
            }
        }
        #endregion
    }
}
