using System.AddIn.Pipeline;
using System.AddIn.Contract;

using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Contracts;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.AddInSideAdapters
{
    /// <summary>
    ///  Adapts the specific IDevice to IDeviceContract 
    ///  it enables communication between IDeviceView and the AddIn
    /// </summary>
    [AddInAdapter]
    public class LBandAdapter : DeviceAdapter, ILBandContract
    {
        /// <summary>
        /// Typed reference kept alongside the base class's reference so the L-band contract members
        /// can reach the L-band view without a cast.
        /// </summary>
        public LBandAddInView lbandView;

        // constructor
        public LBandAdapter(LBandAddInView lbandView)
            : base(lbandView)
        {
            this.lbandView = lbandView;
            
        }

        #region ILBandContract Members

        /// <summary>
        /// Read through on each call, so the host sees the view's current unit ID rather than a
        /// value captured at construction.
        /// </summary>
        public string UnitId
        {
            get { return lbandView.UnitId; }
        }

        #endregion
    }
}
