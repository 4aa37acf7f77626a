/*
 * Shows detailed link status. When the page loads, the add-in's data monitor is handed to the
 * status viewer, and unloading does nothing.
 */
using System.Windows;
using System.Windows.Controls;

using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
	/// <summary>
	/// Interaction logic for DetailedStatus.xaml
	/// </summary>
	public partial class DetailedStatus : Page
	{
		public DetailedStatus()
		{
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			statusViewer.AddMonitor(AddInUI.Instance.StatusMonitors.DataMonitor);
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
