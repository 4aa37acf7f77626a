/*
 * Declares the routed commands used across the device window, one for each area: the device,
 * status, config, access code and hints. Each is a static field created with DeviceWindow as its
 * owner type.
 */
using System.Windows.Input;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Routing governing all
    /// </summary>
    public class EventRouting
    {
        public static RoutedCommand SeptentrioLBR1 = new RoutedCommand("SeptentrioLBR1", typeof(DeviceWindow));
        public static RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));
        public static RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));
        public static RoutedCommand AccessCode = new RoutedCommand("AccessCode", typeof(DeviceWindow));
        public static RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));
    }
}
