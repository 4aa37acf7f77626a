using Lorlerix.API;
using System.AddIn.Pipeline;

namespace Lorlerix.Device.AddInViews
{
    /// <summary>
    /// The L-Band device controller add-in view API.
    /// </summary>
    [AddInBase]
    public abstract class LBandAddInView : DeviceAddInView
    {
        /// <summary>
        /// Gets the L-band receiver's unit ID.
        /// </summary>
        public abstract string UnitId
        {
            // Abstract and get-only, so every L-band add-in must supply the unit ID and callers
            // cannot change it through this view.
            get;
        }
    }
}
