/*
 * Fix modes with implicit values from NoPosition as 0, plus the position callback type.
 */
namespace Lorlerix.API
{
    public enum PositionMode { NoPosition, StandAlone, Differential, Precise, SBAS, Unknown, RTK, Float, PPP_Converging };

    public delegate void PositionHandler(IPosition position);
}
