/*
 * GetSVInfo uses this value to choose the GPS or Glonass satellite list.
 */
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace Dravonix.Work 
{
    #region Enums

    public enum ConstellationType { GPS, Glonass}

    #endregion

}
