/*
 * Declares shared routed commands, each created once with DeviceWindow as its owner type. A routed
 * command runs nothing by itself; a CommandBinding along the element route supplies the handler.
 */
using System.Windows.Input;

namespace Lorlerix.DeviceAddin.SolviTix
{
    /// <summary>
    /// Used to create routed commands for the implicitly contained objects (ungrouping)
    /// </summary>
    public class EventRouting
    {
        public static RoutedCommand SolviTix = new RoutedCommand("SolviTix", typeof(DeviceWindow));
        public static RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));
        public static RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));
        public static RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));
        public static RoutedCommand AccessCodes = new RoutedCommand("AccessCodes", typeof(DeviceWindow));

        /// <summary>
        /// Four numbered info commands that differ only by name.
        /// </summary>
        public static RoutedCommand Info1 = new RoutedCommand("Info1", typeof(DeviceWindow));
        public static RoutedCommand Info2 = new RoutedCommand("Info2", typeof(DeviceWindow));
        public static RoutedCommand Info3 = new RoutedCommand("Info3", typeof(DeviceWindow));
        public static RoutedCommand Info4 = new RoutedCommand("Info4", typeof(DeviceWindow));

        /// <summary>
        /// The string argument becomes the command's Name. These public static fields can also be
        /// referenced from XAML through x:Static.
        /// </summary>
        public static RoutedCommand ReadElevMask = new RoutedCommand("ReadElevMask", typeof(DeviceWindow));
        public static RoutedCommand ReadDOP = new RoutedCommand("ReadDOP", typeof(DeviceWindow));
    }
}
