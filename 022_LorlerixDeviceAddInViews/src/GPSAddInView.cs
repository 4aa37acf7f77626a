/*
 * Empty add-in view type that adds no members beyond DeviceAddInView.
 */
using Lorlerix.API;
using System.AddIn.Pipeline;

namespace Lorlerix.Device.AddInViews
{
    /// <summary>
    /// Lets System.AddIn pipeline discovery recognize this abstract view as an add-in base.
    /// </summary>
    [AddInBase]
    public abstract class GPSAddInView : DeviceAddInView
    {
    }
}
