/*
 * Declares the shared WPF routed commands for DeviceWindow. Each command is created once, when the
 * class is first used, and the owner type recorded on every command is DeviceWindow. The commands
 * hold no logic of their own. Invoking one raises routed CanExecute and Executed events through
 * the element tree, so what a command does comes from the command bindings that handle those
 * events.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Net.Sockets;
using IXMETRA.GNSS;
using IXMETRA.Coord;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Only static fields are declared, so every control that refers to a command shares the same
    /// instance, and bindings match on that instance.
    /// </summary>
    public class EventRouting
    {
        #region Custom Routed Commands
        #region VeltaVel

        public static RoutedCommand VeltaVel = new RoutedCommand("VeltaVel", typeof(DeviceWindow));

        #endregion

        #region Status

        public static RoutedCommand Status = new RoutedCommand("Status", typeof(DeviceWindow));

        #endregion

        #region Config

        public static RoutedCommand Config = new RoutedCommand("Config", typeof(DeviceWindow));

        #endregion

        #region Hints

        public static RoutedCommand Hints = new RoutedCommand("Hints", typeof(DeviceWindow));

        #endregion

        #region Info1

        /// <summary>
        /// Info1 through Info6 are six separate instances, and bindings tell them apart by object
        /// identity rather than by their name strings.
        /// </summary>
        public static RoutedCommand Info1 = new RoutedCommand("Info1", typeof(DeviceWindow));

        #endregion

        #region Info2

        public static RoutedCommand Info2 = new RoutedCommand("Info2", typeof(DeviceWindow));

        #endregion

        #region Info3

        public static RoutedCommand Info3 = new RoutedCommand("Info3", typeof(DeviceWindow));

        #endregion

        #region Info4

        public static RoutedCommand Info4 = new RoutedCommand("Info4", typeof(DeviceWindow));

        #endregion

        #region Info5

        public static RoutedCommand Info5 = new RoutedCommand("Info5", typeof(DeviceWindow));

        #endregion

        #region Info6

        public static RoutedCommand Info6 = new RoutedCommand("Info6", typeof(DeviceWindow));

        #endregion

        #region ReadElevMask

        public static RoutedCommand ReadElevMask = new RoutedCommand("ReadElevMask", typeof(DeviceWindow));

        #endregion


        #region ReadRxConfiguration

        /// <summary>
        /// The string argument becomes the command's Name, and typeof(DeviceWindow) becomes its
        /// OwnerType.
        /// </summary>
        public static RoutedCommand ReadRxConfiguration = new RoutedCommand("ReadRxConfiguration", typeof(DeviceWindow));

        #endregion


        #endregion

    }
}
