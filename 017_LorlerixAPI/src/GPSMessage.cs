/*
 * A device message that can be reset, flagged as a query and encoded to bytes.
 */
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public interface GPSMessage
    {
        void Reset();
        bool IsQuery { get; }
        Bytes Encode();
        string GetType();
    }
}
