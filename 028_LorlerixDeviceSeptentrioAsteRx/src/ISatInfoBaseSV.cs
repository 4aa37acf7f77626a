using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA;
using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// Each implementation reads its own fields from reader and is given the block length.
    /// </summary>
    public interface ISatInfoBaseSV
    {
        // base satellite information struct fro SatInfo and SatInfoBinary block data
        bool SetFrom(OrderedBinaryReader reader, int length);

    }



}
