/*
 * Shows a device's current operating mode, with a button that opens EditOperatingMode using the
 * same device and mode list. The Device setter moves the OperatingModeChanged subscription to the
 * new device and makes the control its own DataContext; each mode change then raises
 * PropertyChanged for OperatingMode. Setting PossibleModes announces UpdateEnabled and
 * UpdateVisibility, which decide whether the button is usable and whether it is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for ReadOperatingMode.xaml
    /// </summary>
    public partial class ReadOperatingMode : UserControl, INotifyPropertyChanged
    {
        public ReadOperatingMode()
        {
            InitializeComponent();
        }

        ICollection<string> possibleModes = null;
        ICorrectionDeviceConfig device = null;
        public ICorrectionDeviceConfig Device
        {
            get { return device; }
            set
            {
                // Detaching from the previous device stops it from refreshing this control after
                // the device is replaced.
                if (device != null)
                {
                    device.OperatingModeChanged -= new Lorlerix.API.DataUpdateHandler(device_OperatingModeChanged);
                }
                device = value;
                this.DataContext = this;
                if (device != null)
                {
                    device.OperatingModeChanged += new Lorlerix.API.DataUpdateHandler(device_OperatingModeChanged);
                }
            }
        }

        public ICollection<string> PossibleModes
        {
            get { return possibleModes; }
            set 
            { 
                possibleModes = value;
                // Both properties derive from the mode list, so bindings re-read them whenever a
                // new list is set.
                RaisePropertyChanged("UpdateEnabled");
                RaisePropertyChanged("UpdateVisibility");
            }
        }

        public string OperatingMode
        {
            // Read straight from Device on each access, so a device must be set before a binding
            // reads this.
            get { return Device.OperatingMode; }
        }

        public string EditorPageIndex { get; set; }

        #region Properies
        public bool UpdateEnabled
        {
            get
            {
                // Enabled when there is at least one mode and a device.
                return possibleModes != null && possibleModes.Count > 0 && device != null;
            }
        }

        public Visibility UpdateVisibility
        {
            get
            {
                // The button is hidden unless there is a real choice: a single mode gives
                // Collapsed even though UpdateEnabled is true, and two or more modes give Visible.
                if (possibleModes == null || possibleModes.Count <= 1)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (device != null)
            {
                device.OperatingModeChanged -= new Lorlerix.API.DataUpdateHandler(device_OperatingModeChanged);
            }
        }

        private void device_OperatingModeChanged()
        {
            RaisePropertyChanged("OperatingMode");
        }

        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            EditOperatingMode editScreen = new EditOperatingMode();
            editScreen.PageIndex = EditorPageIndex;
            editScreen.Device = device;
            // The editor receives the same collection object, not a copy.
            editScreen.PossibleModes = possibleModes;
            editScreen.Show();
        }
        #region Interfaces

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
