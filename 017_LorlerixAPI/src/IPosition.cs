/*
 * Describes a computed position and its extra features. IPosition holds a numeric ident,
 * geographic coordinates, geoid separation, velocity, fix information and constellation, each with
 * its own change event, and enumerating it yields its IPositionFeature items, which
 * IPositionFeatures also gives by index or through Find. IPositionSet holds several positions
 * found by ident, and IVelocity gives speed over ground and course made good with a validity flag.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;


namespace Lorlerix.API
{
    public interface IPositionFeature : IRegularClass<IPositionFeature>, ICloneable, IFlattenable
    {
        int TypeID { get; }
        string Description { get; }
        bool IsSupported { get; }
        event EventHandler ValueChanged;
    }

    public interface IPositionFeatures : IEnumerable<IPositionFeature>, IRegularClass<IPositionFeatures>, ICloneable, IFlattenable
    {
        int Length { get; }
        IPositionFeature this[int index] { get; }
        IPositionFeature Find(int ident);
    }

    public interface IPosition : IEnumerable<IPositionFeature>, IRegularClass<IPosition>, ICloneable, IFlattenable
    {
        int Ident { get; }
        Geog Geog { get; }
        event EventHandler GeogChanged;
        GeoidSeparation GeoidSeparation { get; }
        event EventHandler GeoidSeparationChanged;
        IVelocity Velocity { get; }
        event EventHandler VelocityChanged;
        FixInfo FixInfo { get; }
        event EventHandler FixInfoChanged;
        IConstellation Constellation { get; }
        event EventHandler ConstellationChanged;
        IPositionFeatures Features { get; }
    }

    public interface IPositionSet : IEnumerable<IPosition>, IRegularClass<IPositionSet>, ICloneable, IFlattenable
    {
        int NmrPosition { get; }
        new IPosition this[int index] { get; }
        IPosition Find(int ident);
    }

    public interface IVelocity : IRegularClass<IVelocity>, ICloneable, IEquatable<IVelocity>
    {
        bool IsValid { get; }
        Double SpeedOverGround { get; }
        Heading CourseMadeGood { get; }
    }
}
