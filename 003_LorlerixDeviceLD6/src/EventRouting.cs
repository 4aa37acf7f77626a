/*
 * Declares the routed commands used to navigate the device window. Most name DeviceWindow as their
 * owner; the last names InitialPageViewModel. LD6Settings and RoutingStatus are also stored in
 * breadcrumb entries, so Back navigation re-executes them.
 */
using System.Windows.Input;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Routed commands used to navigate between the pages of the device window.
    /// </summary>
    public class EventRouting
    {
        public static RoutedCommand LD6Settings = new RoutedCommand("LD6Settings", typeof(DeviceWindow));
        public static RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));
        public static RoutedCommand Network = new RoutedCommand("Network", typeof(DeviceWindow));
        public static RoutedCommand NetworkStatus = new RoutedCommand("NetworkStatus", typeof(DeviceWindow));
        public static RoutedCommand Theme = new RoutedCommand("Theme", typeof(DeviceWindow));
        public static RoutedCommand Language = new RoutedCommand("Language", typeof(DeviceWindow));
        public static RoutedCommand RoutingConfig = new RoutedCommand("RoutingConfig", typeof(DeviceWindow));
        public static RoutedCommand RoutingStatus = new RoutedCommand("RoutingStatus", typeof(DeviceWindow));
        public static RoutedCommand InitialSelectionChanged = new RoutedCommand("InitialSelectionChanged", typeof(InitialPageViewModel));
    }
}
