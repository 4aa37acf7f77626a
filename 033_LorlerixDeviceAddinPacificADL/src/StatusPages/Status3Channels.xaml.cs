/*
 * Shows the device's active channel in a channel view and keeps only that channel monitored. On
 * load, and on each active-channel change, it points the view at the active index and starts that
 * channel's monitor. On unload it unsubscribes and stops all monitors. A failure in
 * InitializeComponent is logged as an error rather than thrown.
 */
using System.Windows;
using DA = Lorlerix.API;

using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
	/// <summary>
	/// Interaction logic window for Status3Channels.xaml.
	/// </summary>
	public partial class Status3Channels : Code.MonitorPage
	{
		public Status3Channels() : base (-1)
		{
			try
			{
				InitializeComponent();
			}
			catch (System.Exception e) { AddInUI.LogEvent("Caught exception", e.ToString(), DA.Logging.EventType.Error); }
		}

		// Initialisation
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			channelView.ChannelIndex = padl.ActiveChannelIndex;
			padl.StartChannelMonitor(channelView.ChannelIndex);
			padl.ActiveChannelChanged += new DA.DataUpdateHandler(ChannelChanged);
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			padl.ActiveChannelChanged -= new DA.DataUpdateHandler(ChannelChanged);
			padl.StopChannelMonitors();
		}

		private void ChannelChanged()
		{
			channelView.ChannelIndex = padl.ActiveChannelIndex;
			padl.StartChannelMonitor(channelView.ChannelIndex);
		}
	}
}
