/*
 * Declares WPF routed commands for DeviceWindow, with each name given as the command name and
 * DeviceWindow as owner type.
 */
namespace Lorlerix.Device.Topcon112T
{
    #region --- using ---
    using System.Windows.Input;
    #endregion

    #region --- class EventRouting ---
    public class EventRouting
    {
        /// <summary>
        /// Static fields are made once per process, so every window and binding refers to the same
        /// command object, and handlers match by that object.
        /// </summary>
        public static RoutedCommand Topcon112T = new RoutedCommand("Topcon112T", typeof(DeviceWindow));
        public static RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));
        public static RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));
        public static RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));
        public static RoutedCommand Info1 = new RoutedCommand("Info1", typeof(DeviceWindow));
        public static RoutedCommand Info2 = new RoutedCommand("Info2", typeof(DeviceWindow));
        public static RoutedCommand Info5 = new RoutedCommand("Info5", typeof(DeviceWindow));
        public static RoutedCommand ReadEventMask = new RoutedCommand("ReadEventMask", typeof(DeviceWindow));
        public static RoutedCommand ReadRxConfiguration = new RoutedCommand("ReadRxConfiguration", typeof(DeviceWindow));

    }
    #endregion
}
