using System.Windows;                  // Access to base WPF
using System.Windows.Controls;         // Access to common WPF controls
using System.Windows.Media;            // Handling images and visuals
using System.Windows.Input;            // Handling mouse input
using System.Windows.Media.Imaging;    // For loading embedded image resources
using System.Windows.Markup;           // For parsing Xaml

// ************************
// Custom events and routing
// ************************
namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Routed commands for navigating between the device screens. The name string and owner type
    /// identify each command, so every name here must be unique.
    /// </summary>
    public class EventRouting
    {
        /// <summary>
        /// This command shares its name with the device class, so references inside this class
        /// resolve to the command, not the type.
        /// </summary>
        static public RoutedCommand SeptentrioAsteRx2 = new RoutedCommand("SeptentrioAsteRx2", typeof(DeviceWindow));
        static public RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));
        static public RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));
        static public RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));
        static public RoutedCommand Info1 = new RoutedCommand("Info1", typeof(DeviceWindow));
        static public RoutedCommand Info2 = new RoutedCommand("Info2", typeof(DeviceWindow));
        static public RoutedCommand Info5 = new RoutedCommand("Info5", typeof(DeviceWindow));
        static public RoutedCommand ReadElevMask = new RoutedCommand("ReadElevMask", typeof(DeviceWindow));
        static public RoutedCommand ReadRxConfiguration = new RoutedCommand("ReadRxConfiguration", typeof(DeviceWindow));
    }
}
