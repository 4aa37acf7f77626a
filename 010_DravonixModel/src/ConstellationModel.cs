/*
 * Turns the worker's GPS and GLONASS satellite status into SVBase view models for a sky plot,
 * along with used-satellite counts and HDOP/PDOP text. Update brackets each rebuild with
 * StartEditSVs and EndEditSVs and gets each satellite's model from a reusable buffer through
 * ObtainSVBase. An SVOrderRotator started on the UI timer supplies each satellite's ZOrder.
 */
using Dravonix.Work;
using System.Windows;
using IXMETRA;

namespace Dravonix.Model
{
    /// <summary>
    /// Holds information about GPS satellites
    /// </summary>
    public class ConstellationModel : ConstellationBase
    {
        IWorker worker;
        SVOrderRotator rotator;
        SVBase[] svBuffer;

        /// <summary>
        /// Initializes a new instance of ConstellationModel.
        /// </summary>
        /// <param name="worker"></param>
        public ConstellationModel( IWorker worker )
        {
            // Reusable view models, indexed by position in the combined list of GPS satellites
            // followed by GLONASS satellites; there are 100 slots.
            svBuffer = new SVBase[100];
            
            this.worker = worker;
            rotator = new SVOrderRotator( Timer.UI );
            // The rotator period argument is 2*1000 for LD6 and 1*1000 for other receivers, and
            // 60*1000 when rotation is disabled in the config.
            if ( !worker.LorlerixConfig.DisableSVRotation )
            {
                if ( worker.LorlerixConfig.IsLD6 )
                {
                    rotator.Start( 2 * 1000 );
                }
                else
                {
                    rotator.Start( 1 * 1000 );
                }
            }
            else
            {
                rotator.Start( 60 * 1000 );
            }
        }


        /// <summary>
        /// Updates the satellite information
        /// </summary>
        public void Update()
        {
            if ( worker == null )
                return;

            var gps = worker.Status.Constellation;
            StartEditSVs();
            // The GSA state controls the DOP values and the GSV state controls the satellite list.
            // Without GSA, every field shows a placeholder.
            if ( worker.Status.GSA == ArrivalState.OK )
            {
                if ( worker.Status.GSV == ArrivalState.OK )
                {
                    int countGPS = gps.NmrGPSUsed;
                    int countGLO = gps.NmrGlonassUsed;
                    if ( countGPS > 0 )
                    {
                        NmrGPS = string.Format("{0}", countGPS);
                    }
                    else
                    {
                        NmrGPS = "-";
                    }

                    if ( countGLO > 0 )
                    {
                        NmrGlo = string.Format("{0}", countGLO);
                    }
                    else
                    {
                        NmrGlo = "-";
                    }

                    // count runs on across both loops, so GLONASS satellites take the buffer slots
                    // after the GPS ones and no two satellites share a model.
                    int count = 0;
                    foreach ( ISVInfo item in gps.GPS )
                    {
                        var sv = ObtainSVBase( count++, item );
                        sv.ZOrder = rotator.GetOrder( item.Ident, false );
                        AddGPS( sv );
                    }
                    foreach ( ISVInfo item in gps.Glonass )
                    {
                        var sv = ObtainSVBase( count++, item );
                        sv.ZOrder = rotator.GetOrder( item.Ident, true );
                        AddGlonass( sv );
                    }
                }
                else
                {
                    NmrGPS = "-";
                    NmrGlo = "-";
                }

                HDOP = string.Format( "{0:F1}", worker.Status.HDOP );
                PDOP = string.Format( "{0:F1}", worker.Status.PDOP );
            }
            else
            {
                NmrGPS = "-";
                NmrGlo = "-";
                HDOP = "-.-";
                PDOP = "-.-";
            }
            EndEditSVs();
        }


        SVBase ObtainSVBase( int index, ISVInfo sv )
        {
            // A buffer slot is filled on first use and then reused on later updates. Every display
            // field is rewritten below, so no values from the previous satellite remain.
            var result = svBuffer[ index ];
            if ( result == null )
            {
                // Create a view model object to represent the SV and add to list.
                result = new SVBase();
                svBuffer[index] = result;
            }

            bool isUsed = sv.Mode == SVStatusMode.Used;

            result.Label = string.Format("{0:00}", sv.Ident);
            result.VisUsed = isUsed ? Visibility.Visible : Visibility.Collapsed;
            result.VisNotUsed = isUsed ? Visibility.Collapsed : Visibility.Visible;
            result.Visibility = Visibility.Visible;

            // Elevation sets the distance from the plot centre: 90 degrees gives 0 (the centre), 0
            // degrees gives 1 (the rim) and 45 degrees gives 0.5. The azimuth sine and cosine then
            // scale that distance into X and Y.
            double radial = (90.0 - sv.Elevation.Value) / 90.0; // (0 to 1)
            result.X = sv.Azimuth.Sin * radial;
            result.Y = sv.Azimuth.Cos * radial;
            result.Azimuth = sv.Azimuth.Value;

            var isRising = sv.IsRising;
            // IsRising is nullable, and no value gives SVDirection.None.
            if ( isRising != null )
            {
                result.DirectionMode = sv.IsRising.Value ? SVDirection.Rising : SVDirection.Falling;
            }
            else
            {
                result.DirectionMode = SVDirection.None;
            }

            return result;
        }
    }
}
