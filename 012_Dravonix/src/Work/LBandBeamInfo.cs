/*
 * Pairs a beam definition with the elevation and azimuth computed for one observer position, as
 * produced by LBandBeams.GetVisibleBeams.
 */
using IXMETRA.Coord;
using IXMETRA;
using IXMETRA.IO.NMEA;

namespace Dravonix.Work
{
    public struct LBandBeamInfo
    {
        LBandBeam def;
        Degree elev;
        Heading azi;

        public LBandBeamInfo(LBandBeam def, Degree elev, Heading azi)
        {
            this.def = def;
            this.elev = elev;
            this.azi = azi;
        }

        public Degree Elevation
        { get { return elev; } }

        public Heading Azimuth
        { get { return azi; } }

        public LBandBeam Definition
        { get { return def; } }

        public override string ToString()
        {
            return string.Format("{0}, Elev:{1:F1}, Azi:{2:F1}", def, elev.Value, azi.AsDegree.Value);
        }

        /// <summary>
        /// Requires the same beam definition and exactly equal elevation and azimuth values, with
        /// no tolerance applied.
        /// </summary>
        public bool IsTheSameAs(LBandBeamInfo info)
        {
            if (!info.def.IsTheSameAs(this.def))
            { return false; }

            if (info.elev.Value != this.elev.Value)
            { return false; }

            if (info.azi.Value != this.azi.Value)
            { return false; }

            return true;
        }
    }
}
