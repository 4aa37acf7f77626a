using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for EditOperatingMode.xaml
    /// </summary>
    public partial class EditOperatingMode : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        // Keep track of the modes we have initialized the wheel with:
        private static List<String> wheelValues = new List<String>();

        // Keep track of the updating label, because we don't get notification which page we're moving to until AFTER the current page has been disposed:
        private static Boolean updating = false;

        ICorrectionDeviceConfig device;

        public EditOperatingMode()
        {
            InitializeComponent();
        }

        public ICorrectionDeviceConfig Device
        {
            get { return device; }
            set 
            {
                device = value;
                this.DataContext = this;

                // The wheel is loaded by whichever of Device and PossibleModes is set second, so
                // either order works. Because wheelValues is static, a list left by an earlier
                // instance also satisfies this check.
                if ( wheelValues.Count > 0 )
                {
                    InitialiseWheel(device.OperatingMode);
                }
            }
        }

        public IEnumerable<String> PossibleModes
        {
            get { return wheelValues; }
            set
            {
                // The given sequence is copied into the shared list rather than kept.
                wheelValues.Clear();
                foreach (String mode in value)
                {
                    wheelValues.Add(mode);
                }

                if ( device != null )
                {
                    InitialiseWheel(device.OperatingMode);
                }
            }
        }

        public String OperatingMode
        {
            // Requires Device to be set.
            get { return device.OperatingMode; }
        }

        public Boolean UpdateEnabled
        {
            // Enabled only with no change pending, a mode selected, and that selection differing
            // from the device's present mode.
            get { return (!currentMode.IsUpdating && modeSelect.SelectedItem != null && device.OperatingMode != modeSelect.SelectedItem.Name); }
        }


        private void InitialiseWheel(String currentValue)
        {
            // Start out by loading all the available options into the list:
            ObservableCollection<TextWheelItem> items = new ObservableCollection<TextWheelItem>();
            for (int c = 0; c < wheelValues.Count; c++)
            {
                TextWheelItem item = new TextWheelItem(wheelValues[c]);
                if (wheelValues[c] == currentValue)
                {
                    // Mark the current mode as checked:
                    item.IsSelectedItem = true;
                    item.ShowCheckboxIcon = true;
                }

                items.Add(item);
            }
            modeSelect.loadList(items, currentValue);
        }

        private void UpdateWheelItems()
        {
            foreach (TextWheelItem item in modeSelect.ItemList)
            {
                // Only the item matching the device's mode keeps the selected state and the check
                // icon.
                Boolean newSelectedState = (item.Name == device.OperatingMode);
                item.IsSelectedItem = newSelectedState;
                item.ShowCheckboxIcon = newSelectedState;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Removed again on unload. The removal finds this handler because delegates for the
            // same method and target compare equal.
            device.OperatingModeChanged += new DataUpdateHandler(device_OperatingModeChanged);

            // Add a letter to identify us as an editor, rather than a viewer (they use same resource):
            title.Content = PageIndex + "-E: " + title.Content;

            // Restore state (since it has to be static to get over issue with Unloaded event):
            currentMode.IsUpdating = updating;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Store state (since it has to be static to get over issue with Unloaded event):
            updating = currentMode.IsUpdating;

            device.OperatingModeChanged -= new DataUpdateHandler(device_OperatingModeChanged);
        }

        private void device_OperatingModeChanged()
        {
            // The device has reported its new mode, so the pending state ends and the check mark
            // moves to the applied mode.
            modeSelect.SelectValue(device.OperatingMode);
            currentMode.IsUpdating = false;
            UpdateWheelItems();
            RaisePropertyChanged("OperatingMode");
            RaisePropertyChanged("UpdateEnabled");
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (modeSelect.SelectedItem != null)
            {
                // Set before writing the mode, so that if the device raises OperatingModeChanged
                // during the assignment, its reset to false is not overwritten.
                currentMode.IsUpdating = true;
                device.OperatingMode = modeSelect.SelectedItem.Name;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void modeSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeSelect.SelectedItem != null)
            {
                RaisePropertyChanged("UpdateEnabled");
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
