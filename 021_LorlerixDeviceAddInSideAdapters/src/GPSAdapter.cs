using System.AddIn.Pipeline;
using System.AddIn.Contract;

using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Contracts;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.AddInSideAdapters
{
    /// <summary>
    ///  Adapts the specific IDevice to IDeviceContract,
    ///  it also enables communication between IDeviceView and the AddIn
    /// </summary>
    [AddInAdapter]
    public class GPSAdapter : DeviceAdapter, IGPSContract
    {
        /// <summary>
        /// The typed reference is stored even though this adapter adds no GPS-specific members; the
        /// contract surface comes from DeviceAdapter.
        /// </summary>
        public GPSAddInView gpsView;

        // constructor
        public GPSAdapter(GPSAddInView gpsView)
            : base(gpsView)
        {
            this.gpsView = gpsView;
        }
    }
}
