/*
 * Declares four static routed commands, each owned by the DeviceWindow type, for UI elements of
 * the add-in to bind to.
 */
using System.Windows.Input;

namespace Lorlerix.DeviceAddin.PacificADL
{
    public class EventRouting
    {
        public EventRouting() { }

        public static RoutedCommand PacificADL = new RoutedCommand("PacificADL", typeof(DeviceWindow));
        public static RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));
        public static RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));
        public static RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));
    }
}
