/*
 * Static routed commands, created once and shared by all windows, each identified by name and
 * owner type. Four are owned by DeviceWindow and OperatingMode by Status1General.
 */
using System.Windows.Input;

namespace Lorlerix.DeviceAddin.HemisphereSBX4
{
    public class EventRouting
    {
        public static RoutedCommand HemisphereSBX4 = new RoutedCommand("HemisphereSBX4", typeof(DeviceWindow));
        public static RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));
        public static RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));
        public static RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));
        public static RoutedCommand OperatingMode = new RoutedCommand("OperatingMode", typeof(StatusPages.Status1General));
    }
}
