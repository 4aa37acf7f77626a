/*
 * Lets the user view and change the receiver's COM4 baud rate from a wheel of fixed rates. The
 * wheel is built on load from the rate the receiver reports, with only the matching entry ticked.
 * Pressing Update writes the chosen rate and subscribes to the rate's ValueChanged event once.
 * When that event fires, the handler unsubscribes, moves the tick to the new rate and raises
 * PropertyChanged so bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics.CodeAnalysis;

using static IXMETRA.Timer;

using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInViews;
using Lorlerix.DeviceAddIn.SeptentrioAsteRx;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for EditCOM4BaudRatePage.xaml
    /// </summary>
    public partial class EditCOM4BaudRatePage : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Shared by every instance; the list order is the wheel order, and a current rate not in
        /// this list leaves no entry ticked.
        /// </summary>
        private static List<String> wheelValues = new List<string>(new string[] { "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
        private static bool updating = false;
        
        private SeptentrioAsteRx2 asterx;

        public EditCOM4BaudRatePage()
        {
            InitializeComponent();
            asterx = SeptentrioAsteRx2.Instance;
        }

        public string BaudRate
        {
            // Read live from the receiver on every get, so bound controls see a new rate only
            // after PropertyChanged is raised for it.
            get { return asterx.Control.COM4BaudRate.Value; }
        }
      
        public bool UpdateEnabled
        {
            // Strings are compared. For example, with the receiver at 9600 and 115200 selected,
            // this is true; selecting 9600 makes it false, and any pending update makes it false.
            get { return !currentRate.IsUpdating && (rateSelect.SelectedItem != null) && BaudRate != rateSelect.SelectedItem.Name; }
        }

        /// <summary>
        /// currentValue is also passed to loadList along with the items.
        /// </summary>
        void InitialiseWheel(String currentValue)
        {
            ObservableCollection<TextWheelItem> itemList = new ObservableCollection<TextWheelItem>();
            for (int i = 0; i < wheelValues.Count; i++)             
            {
                TextWheelItem itemListValue = new TextWheelItem(wheelValues[i]);
                if (wheelValues[i] == currentValue)
                {
                    itemListValue.IsSelectedItem = true;
                    itemListValue.ShowCheckboxIcon = true;
                }
                itemList.Add(itemListValue);
            }

            rateSelect.loadList(itemList,currentValue);
        }

        /// <summary>
        /// After a rate change, ticks only the entry equal to the receiver's current rate and
        /// clears the others.
        /// </summary>
        void UpdateWheelItems()
        {
            foreach (TextWheelItem item in rateSelect.ItemList)
            {
                bool checkValue = item.Name == BaudRate;
                item.IsSelectedItem = checkValue;
                item.ShowCheckboxIcon = checkValue;
            }
        }

        /// <summary>
        /// Responds to the event that the form has loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Upadate the title with the Page Index
            title.Content = this.PageIndex + "-E: " + title.Content;

            currentRate.IsUpdating = updating;

            // Bindings to BaudRate and UpdateEnabled resolve against this page.
            DataContext=this;
            InitialiseWheel(BaudRate);
        }

        /// <summary>
        /// Covers a page closed while an update is pending, because COM4BaudRateUpdated only
        /// removes itself when ValueChanged fires.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {            
            // Unsubscribe event handlers
            asterx.Control.COM4BaudRate.ValueChanged -= COM4BaudRateUpdated;
        }

        /// <summary>
        /// Sends the new baudrate to the GNSS Receiver.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (rateSelect.SelectedItem != null)
            {
                currentRate.IsUpdating = true;

                // Subscribing before the assignment means a ValueChanged raised by the write is
                // not missed.
                asterx.Control.COM4BaudRate.ValueChanged += COM4BaudRateUpdated;
                asterx.Control.COM4BaudRate.Value = rateSelect.SelectedItem.Name;
            }
        }

        private void COM4BaudRateUpdated(object sender, EventArgs e)
        {
            // Update finished
            currentRate.IsUpdating = false;

            // Unsubscribe
            asterx.Control.COM4BaudRate.ValueChanged -= COM4BaudRateUpdated;

            rateSelect.SelectValue(BaudRate);
            UpdateWheelItems();
            // Both names are raised so the displayed rate and the Update button's state re-read
            // their values.
            RaisePropertyChanged("BaudRate");
            RaisePropertyChanged("UpdateEnabled");
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void rateSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rateSelect.SelectedItem != null)
            {
                // Only UpdateEnabled depends on the selection, so only it is refreshed.
                RaisePropertyChanged("UpdateEnabled");
            }
        }

        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
