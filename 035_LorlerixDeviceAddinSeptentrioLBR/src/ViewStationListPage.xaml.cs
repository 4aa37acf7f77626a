using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Shows the stations of the active beam, ticked where they are selected for the stream; the
    /// list follows the demodulator's station and channel changes.
    /// </summary>
    public partial class ViewStationListPage : StaticLD6LCDWindow
    {
        private IDemodulatorConfig lbr1 = SeptentrioLBR1.Instance.Controller;
        private string streamID;

        public ViewStationListPage(string streamID)
        {
            InitializeComponent();
            this.streamID = streamID;
            titleLabel.Content = titleLabel.Content.ToString() + " stream " + streamID;
        }

        public ObservableCollection<TextWheelItem> populateList()
        {
            ObservableCollection<TextWheelItem> stationItems = new ObservableCollection<TextWheelItem>();
            int count = 0;
            foreach (IStation station in GetStations())
            {
                TextWheelItem item = new TextWheelItem(station.StationID.ToString(), station.UID);
                item.ShowCheckboxIcon = true;
                item.IsSelectedItem = station.SelectionForStream(streamID);
                if (item.IsSelectedItem)
                {
                    count++;
                }
                stationItems.Add(item);
            }
            enabledStationsCount.Content = count.ToString() + " of " + stationItems.Count.ToString();
            return stationItems;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbr1.ActiveChannelChanged += Reload;
            lbr1.ChannelChanged += lbr1_ChannelChanged;
            lbr1.StationChanged += lbr1_StationChanged;
            Reload();
        }

        private void Reload()
        {
            try
            {
                stationsWheel.loadList(populateList());
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        private void lbr1_ChannelChanged(int index)
        {
            if (index == lbr1.ActiveChannelIndex)
            {
                Reload();
            }
        }

        private void lbr1_StationChanged(string uid)
        {
            Reload();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            lbr1.ActiveChannelChanged -= Reload;
            lbr1.ChannelChanged -= lbr1_ChannelChanged;
            lbr1.StationChanged -= lbr1_StationChanged;
        }

        /// <summary>
        /// An empty list when there is no active beam.
        /// </summary>
        private ICollection<IStation> GetStations()
        {
            if (lbr1.ActiveChannel != null)
            {
                return lbr1.ActiveChannel.AllStations;
            }
            return new List<IStation>();
        }
    }
}
