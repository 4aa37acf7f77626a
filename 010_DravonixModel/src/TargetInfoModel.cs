/*
 * Formats one target's range, bearing, identifier, name and status for display, and picks the
 * status colour from the worker's night-mode setting.
 */
using System;
using Dravonix.Work;

namespace Dravonix.Model
{
    /// <summary>
    /// Information about a single target
    /// </summary>
    public class TargetInfoModel : TargetInfoBase
    {
        IWorker worker;

        public TargetInfoModel( IWorker worker )
        {
            this.worker = worker;
        }

        public void UpdateFromInfo( ITargetInfo info )
        {
            // A blank target shows placeholders for range and bearing but still gets its ID, name
            // and status.
            if ( info.Status == TargetState.Blank )
            {
                Range = "-.-";
                Bearing = "-.-";
            }
            else
            {
                var n = info.Range;
                // Ranges above 999.9 switch to kilometres; for example, 1500 gives 1.5 km and 850
                // gives 850.0 m.
                if ( n > 999.9 )
                {
                    Range = string.Format( "{0:F1} km", info.Range / 1000.0 );
                }
                else
                {
                    Range = string.Format( "{0:F1} m", info.Range );
                }

                Bearing = string.Format( "{0:F1}", info.Bearing );
            }
            ID = string.Format( "T{0}", info.Ident );
            Name = info.Name;
            IDPlusName = string.Format( "{0}  {1}", ID, Name );
            // Any status other than Enabled, including Blank, is shown as Disabled.
            Status = info.Status == TargetState.Enabled ? "Enabled" : "Disabled";
            if ( worker.UserConfig.IsNightMode )
            {
                StatusColour = info.Status == TargetState.Enabled ? EnabledColourNight : DisabledColourNight;
            }
            else
            {
                StatusColour = info.Status == TargetState.Enabled ? EnabledColour : DisabledColour;
            }
        }
    }
}
