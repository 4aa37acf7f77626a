/*
 * A heading value with its age and a validity flag.
 */
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public interface IHeadingInfo
    {
        Heading Value { get; }
        double Age { get; }
        bool IsValid { get; }
    }
}
