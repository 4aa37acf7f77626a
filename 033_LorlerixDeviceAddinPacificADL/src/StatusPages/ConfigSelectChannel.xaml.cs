/*
 * Lets the user choose the device's active channel from a selector that holds each channel with a
 * nonzero frequency. On load it subscribes to channel and active-channel events and builds the
 * items, each keyed by channel ID with the channel object as its value, together with a summary
 * text per channel and the active channel preselected. Picking an item makes that channel active
 * through the config interface. An active-channel event passes the new ID back to the selector,
 * and an update to the active or selected channel replaces its item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using DA = Lorlerix.API;

using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
    /// <summary>
    /// Interaction logic for ConfigSelectChannel.xaml
    /// </summary>
    public partial class ConfigSelectChannel : Code.MonitorPage
    {
        public ConfigSelectChannel() : base (-1)
        {
            InitializeComponent();
        }

		// Initialisation
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			padl.ChannelChanged += new DA.IndexedDataUpdateHandler(padl_ChannelChanged);
			padl.ActiveChannelChanged += new DA.DataUpdateHandler(padl_ActiveChannelChanged);
			channelSelector.SelectionChanged += new Device.Generic.UI.GenericSelector.SelectionChangedHandler(channelSelector_SelectionChanged);
			Initialise();
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			padl.ChannelChanged -= new DA.IndexedDataUpdateHandler(padl_ChannelChanged);
			padl.ActiveChannelChanged -= new DA.DataUpdateHandler(padl_ActiveChannelChanged);
		}

		// Changes to underlying data
		private void Initialise()
		{
			// Set up key/value pairs with key = string displayed in Carousel, value = channel
			channels = new ObservableCollection<Lorlerix.Utils.KVPair<string, object>>();
			Dictionary<object, string> channelSummaryDictionary = new Dictionary<object, string>();
			Lorlerix.Utils.KVPair<string, object> selectedKvp = null;

			for (int index = 0; index < padl.ChannelCount; index++)
			{
				IChannel channel = padl.GetChannel(index);
				if (channel.Frequency != 0)
				{
					// Create the 'item' View model
					Lorlerix.Utils.KVPair<string, object> kvp =
							new Lorlerix.Utils.KVPair<string, object>(channel.ChannelID, channel);
					channels.Add(kvp);

					// Create the 'summary' View model
					channelSummaryDictionary[channel] = ChannelSummary(channel);

					// For interface-typed operands this is a reference comparison; if no listed
					// channel is the active one, selectedKvp stays null.
					if (channel == padl.ActiveChannel)
						selectedKvp = kvp;
				}
			}
			channelSelector.Initialise(channels, channelSummaryDictionary, selectedKvp);
		}

		private void padl_ActiveChannelChanged()
		{
			channelSelector.UpdateReceived(padl.ActiveChannel.ChannelID);
		}

		private void padl_ChannelChanged(int index)
		{
			if (index == padl.ActiveChannelIndex || index == channelSelector.SelectedIndex)
			{
				IChannel channel = padl.GetChannel(index);
				// A fresh pair is stored because the channel object is read again from the device.
				channels[index] = new Lorlerix.Utils.KVPair<string, object>(channel.ChannelID, channel);
			}
		}

		void channelSelector_SelectionChanged(object sender, Lorlerix.Utils.KVPair<string, object> selection)
		{
			if (selection != null)
			{
				// The item value is the IChannel itself, so it is handed straight to the
				// configuration.
				padlConfig.ActiveChannel = (IChannel)selection.Value;
			}
		}

		private string ChannelSummary(IChannel channel)
		{
			// A null channel gives an empty summary.
			if (channel == null)
				return "";
			// With a frequency of 450125000 this gives "ID: 450.125MHz".
			double freq = channel.Frequency * 0.000001;
			return channel.ChannelID + ": " + freq.ToString("F3") + "MHz";
		}

		ObservableCollection<Lorlerix.Utils.KVPair<string, object>> channels;

		// Interfaces to the correction device
		ICorrectionDeviceConfig padlConfig = AddInUI.Instance.CorrectionDevice;
    }
}
