/*
 * Declares the routed commands that pages raise for a DeviceWindow to handle; each is owned by the
 * DeviceWindow type and named after its field.
 */
using System.Windows.Input;
using Lorlerix.Device.Algorithms;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// All commands are static fields, so they can be bound or executed without creating an
    /// instance.
    /// </summary>
    public class EventRouting
    {
        public EventRouting()
        {
        }

        //Routed commands for device windows to handle.
        public static RoutedCommand Algorithms = new RoutedCommand("Algorithms", typeof(DeviceWindow));
        public static RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));
        public static RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));
        
        /// <summary>
        /// These are five distinct commands, so a window can bind each one to its own handler.
        /// </summary>
        public static RoutedCommand Info1 = new RoutedCommand("Info1", typeof(DeviceWindow));
        public static RoutedCommand Info2 = new RoutedCommand("Info2", typeof(DeviceWindow));
        public static RoutedCommand Info3 = new RoutedCommand("Info3", typeof(DeviceWindow));
        public static RoutedCommand Info4 = new RoutedCommand("Info4", typeof(DeviceWindow));
        public static RoutedCommand Info5 = new RoutedCommand("Info5", typeof(DeviceWindow));

        public static RoutedCommand ReadElevMask = new RoutedCommand("ReadElevMask", typeof(DeviceWindow));
        public static RoutedCommand ReadCorrectionInput = new RoutedCommand("ReadCorrectionInput", typeof(DeviceWindow));
    }
}
