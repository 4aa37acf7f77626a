/*
 * A geoid separation with a validity flag and its geoid model; NotSet and Unknown are distinct
 * values.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public enum GeoidModel
    {
        NotSet,
        IGS,
        User,
        Unknown,
        EGM96
    }

    public interface IGeoidSeparation
    {
        bool IsValid { get; }
        Double Separation { get; }
        GeoidModel GeoidModel { get; }
    }
}
