/*
 * Presents a summary of the active channel and the UHF link as string view properties, bound
 * through its own DataContext. On load it subscribes to device and link events, and unloading
 * removes the same handlers. Each event raises PropertyChanged for the group of properties it
 * affects, and no values are cached. Every getter reads the device or link again each time it is
 * called, so the view shows the state at the moment of the notification.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using DA = Lorlerix.API;

using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.PacificADL;

namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
    /// <summary>
    /// Interaction logic for Status2DeviceSummary.xaml
    /// </summary>
    public partial class Status2DeviceSummary : UserControl, INotifyPropertyChanged
    {
		public Status2DeviceSummary()
		{
			InitializeComponent();

			DataContext = this;
		}

		// Initialisation
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Removal on unload works because delegates to the same method on the same instance
			// compare equal. Each load attaches a new set of handlers.
			padl.ActiveChannelChanged += new DA.DataUpdateHandler(ChannelChanged);
			padlLink.LinkNameChanged += new DA.DataUpdateHandler(PropertyRefresh);
			padl.ChannelChanged += new DA.IndexedDataUpdateHandler(ChannelRefresh);
			padlLink.ProtocolChanged += new DA.DataUpdateHandler(PropertyRefresh);
			padlLink.ModulationChanged += new DA.DataUpdateHandler(PropertyRefresh);
			padlLink.ErrorCorrectionChanged += new DA.DataUpdateHandler(PropertyRefresh);
			padlLink.SquelchChanged += new DA.DataUpdateHandler(PropertyRefresh);
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			padl.ActiveChannelChanged -= new DA.DataUpdateHandler(ChannelChanged);
			padlLink.LinkNameChanged -= new DA.DataUpdateHandler(PropertyRefresh);
			padl.ChannelChanged -= new DA.IndexedDataUpdateHandler(ChannelRefresh);
			padlLink.ProtocolChanged -= new DA.DataUpdateHandler(PropertyRefresh);
			padlLink.ModulationChanged -= new DA.DataUpdateHandler(PropertyRefresh);
			padlLink.ErrorCorrectionChanged -= new DA.DataUpdateHandler(PropertyRefresh);
			padlLink.SquelchChanged -= new DA.DataUpdateHandler(PropertyRefresh);
		}

		/// <summary>
		/// Raise a change event for all view properties related to the active channel.
		/// </summary>
		private void ChannelChanged()
		{
			// A new active channel can change its ID as well as its frequency and rate, so all
			// three are raised.
			RaisePropertyChanged("ChannelID");
			RaisePropertyChanged("Frequency");
			RaisePropertyChanged("LinkSpeed");
		}

		/// <summary>
		/// Raise a change event for all view properties related to all channels.
		/// </summary>
		/// <param name="channelIndex"></param>
		private void ChannelRefresh(int channelIndex)
		{
			// The index is not checked: an update to any channel refreshes frequency and rate, and
			// the getters then read the active channel.
			RaisePropertyChanged("Frequency");
			RaisePropertyChanged("LinkSpeed");
		}

		/// <summary>
		/// Raise a change event for all view properties that don't update with bytestream commands.
		/// </summary>
		private void PropertyRefresh()
		{
			// All five link properties are raised together for any of the five link events.
			RaisePropertyChanged("LinkName");
			RaisePropertyChanged("Protocol");
			RaisePropertyChanged("Modulation");
			RaisePropertyChanged("ErrorCorrection");
			RaisePropertyChanged("Squelch");
		}

		// View Properties
		public string ChannelID
		{
			get
			{
				// This getter and the two that follow dereference ActiveChannel, so they need the
				// device to have an active channel.
				return padl.ActiveChannel.ChannelID;
			}
		}
		public string Frequency
		{
			get
			{
				// Converting to decimal before scaling keeps the result exact: 450125000 gives
				// "450.125".
				return ((decimal)padl.ActiveChannel.Frequency * 0.000001M).ToString("F3");
			}
		}
		public string LinkSpeed
		{
			get
			{
				return padl.ActiveChannel.TransmissionRate.ToString();
			}
		}
		public string Protocol
		{
			get
			{
				// The raw protocol string is shown through PCADLLookup rather than as it is.
				return PCADLLookup.Lookup(padlLink.Protocol);
			}
		}
		public string Modulation
		{
			get
			{
				return padlLink.Modulation;
			}
		}
		public string ErrorCorrection
		{
			get
			{
				return padlLink.ErrorCorrection;
			}
		}
		public string Squelch
		{
			get
			{
				return padlLink.Squelch.ToString();
			}
		}

		// Standard INotifyPropertyChange handling
		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		// Interfaces to the correction device
		ICorrectionDevice padl = AddInUI.Instance.CorrectionDevice;
		IUHFDataLink padlLink = AddInUI.Instance.UHFLink;
    }
}
