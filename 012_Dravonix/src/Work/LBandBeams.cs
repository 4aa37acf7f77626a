/*
 * Computes where each configured beam appears from a given position, and returns the beams above
 * an elevation mask together with their elevation and azimuth.
 */
using IXMETRA.Coord;
using IXMETRA;
using IXMETRA.IO.NMEA;

namespace Dravonix.Work
{
    public class LBandBeams : ILBandBeams
    {
        ILBandBeamsConfig config;
        FlatEarth flatEarth;

        public LBandBeams(ILBandBeamsConfig cfg)
        {
            config = cfg;
            flatEarth = new FlatEarth(new Geog(), Spheroid.WGS84);
        }

        /// <summary>
        /// Re-centres the shared FlatEarth on position, converts the beam location to grid
        /// coordinates, and reads azimuth and elevation from the offset to the origin. If the
        /// conversion fails it returns false with default out values.
        /// </summary>
        public bool GetBeamLocation(Geog position, LBandBeam beam, out Degree elevation, out Heading azimuth)
        {
            elevation = new Degree();
            azimuth = new Heading();

            this.flatEarth.SetOrigin(position);

            Grid beamLocation = new Grid();
            if (!flatEarth.GeogToGrid(beam.Location, beamLocation))
            {
                return false;
            }

            Grid.Delta delta = beamLocation - this.flatEarth.GridOrigin;
            azimuth = delta.HAzimuth;
            elevation = delta.DElevation;

            return true;
        }

        public IArray<LBandBeamInfo> GetVisibleBeams(Geog position, Degree elevationMask)
        {
            ArrayList<LBandBeamInfo> infoList = new ArrayList<LBandBeamInfo>();

            Degree e;
            Heading a;
            foreach(LBandBeam beam in config.Beams)
            {
                bool success = this.GetBeamLocation(position, beam, out e, out a);
                if (success)
                {
                    // The test is strictly above, so a beam exactly at the mask is left out.
                    // Visible beams keep the order of the config.
                    if (e > elevationMask)
                    {
                        infoList.Add(new LBandBeamInfo(beam, e, a));
                    }
                }
            }

            return infoList;
        }
    }
}
