/*
 * Sets up a manual tuning page: a channel editor limited to 430–470 MHz and a spinner listing the
 * device's usable channels. The constructor configures the editor and fills the spinner. Loading
 * hooks the spinner and starts monitoring the edited channel, and each new selection moves both
 * the editor and the monitor to that channel. Unloading stops all channel monitors.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using DA = Lorlerix;

using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.PacificADL.ConfigPages
{
	/// <summary>
	/// Interaction logic for ConfigManualTune.xaml
	/// </summary>
	public partial class ConfigManualTune : Page
	{
		public ConfigManualTune()
		{
			InitializeComponent();

			channelPage.MinValue = 430;
			channelPage.MaxValue = 470;
			// Raw frequencies are multiplied by this scale, so 450125000 is shown as 450.125 MHz
			// with three decimals.
			channelPage.FrequencyScale = 0.000001;
			channelPage.FrequencyUnits = "MHz";
			channelPage.DecimalPlaces = 3;
			channelPage.Channels = AddInUI.Instance.CorrectionDevice;
			channelPage.ChannelIndex = padl.ActiveChannelIndex;
			// An active index of 0 is treated as 1 before the shift below.
			if (channelPage.ChannelIndex < 1)
				channelPage.ChannelIndex = 1;
			channelPage.ShowBitrate = Visibility.Hidden;
			channelPage.Bitrates = new int[] { 4800, 9600 };
			channelPage.EditorPageIndex = DeviceWindow.Navigator.CurrentIndex;
			// The selector is given ChannelIndex - 1, and then the editor index drops by one as
			// well; with an active index of 3, the selector starts at 2 and the editor ends on
			// channel index 2.
			InitialiseSelector(channelPage.ChannelIndex - 1);
			channelPage.ChannelIndex -= 1;
		}


		// Initialisation
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			channelSelector.SelectionChanged += new Device.Generic.UI.LD6LCDListSpinner.SelectionChangedHandler(channelSelector_SelectionChanged);
			padl.StartChannelMonitor(channelPage.ChannelIndex);
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			padl.StopChannelMonitors();	// Only monitor the displayed channel.
		}

		private void InitialiseSelector(int initialIndex)
		{
			ObservableCollection<Lorlerix.Utils.KVPair<string, object>> channels = new ObservableCollection<Lorlerix.Utils.KVPair<string, object>>();
			for (int index = 0; index < padl.ChannelCount; index++)
			{
				IChannel channel = padl.GetChannel(index); 
				// A channel is listed only if its frequency is nonzero and its ID parses to 1 or
				// more. Each item keeps the device index as its value, so a list position need not
				// equal a channel index.
				if (channel.Frequency != 0 && Convert.ToInt32(channel.ChannelID) >= 1)
				{
					channels.Add(new Lorlerix.Utils.KVPair<string, object>(channel.ChannelID, index));
				}
			}
			channelSelector.LoadItems(channels, initialIndex);
		}

		private void channelSelector_SelectionChanged(object sender, Lorlerix.Utils.KVPair<string, object> newSelection)
		{
			if (newSelection != null)
			{
				// The stored device index, not the list position, drives both the editor and the
				// monitor.
				channelPage.ChannelIndex = (int)newSelection.Value;
				padl.StartChannelMonitor(channelPage.ChannelIndex);
			}
		}

		// Interfaces to the correction device
		ICorrectionDevice padl = AddInUI.Instance.CorrectionDevice;
	}
}
