using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using DA = Lorlerix.API;

using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
	/// <summary>
	/// Interaction logic for ChannelData.xaml
	/// </summary>
	public partial class ChannelData : UserControl, INotifyPropertyChanged
	{
		public ChannelData()
		{
			InitializeComponent();

			channelView.FrequencyScale = 0.000001M;
			channelView.FrequencyFormat = "F3";
			channelView.FrequencyUnits = "MHz";
			DataContext = this;

			// This runs with the default index 0 until ChannelIndex is set.
			UpdateInterfaces();
		}

		public int ChannelIndex
		{
			get
			{
				return channelIndex;
			}
			set
			{
				this.channelIndex = value;
				UpdateInterfaces();
			}
		}

		private void UpdateInterfaces()
		{
			// An index beyond the channel count keeps the previously shown channel rather than
			// failing; negative indices are not guarded.
			if (channelIndex < padl.ChannelCount)
			{
				this.channel = padl.GetChannel(channelIndex);
				channelView.Channel = this.channel;
			}
		}

		// Initialisation
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			padl.ChannelChanged += new DA.IndexedDataUpdateHandler(padl_ChannelChanged);
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			padl.ChannelChanged -= new DA.IndexedDataUpdateHandler(padl_ChannelChanged);
		}

		// Changes to underlying data
		private void padl_ChannelChanged(int index)
		{
			// Changes to other channels are ignored. The proxy replaces the channel object on each
			// update, so the shown channel is read again.
			if (index == channelIndex)
			{
				UpdateInterfaces();
				RaisePropertyChanged("StationID");
				RaisePropertyChanged("StationName");
				channelView.Refresh();
			}
		}

		// View properties
		public object StationID
		{
			// Placeholders; raising change events for them has no visible effect until they return
			// real data.
			get { return "unknown"; }
		}
		public object StationName
		{
			get { return "unknown"; }
		}

		// Standard INotifyPropertyChange handling
		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		int channelIndex;	// The index of the channel represented by the DataContext channel
		IChannel channel;	
		ICorrectionDevice padl = AddInUI.Instance.CorrectionDevice;
	}
}
