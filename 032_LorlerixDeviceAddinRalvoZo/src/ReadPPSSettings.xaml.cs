/*
 * Read-only page that binds its DataContainer to the shared VeltaVel instance on load and reports
 * any failure to the system event log. Its Edit button opens EditPPSSettingsPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Logging;

namespace Lorlerix.DeviceAddin.RalvoZo
{
	public partial class ReadPPSSettings : Page
	{
		private VeltaVel oem6;    
		public ReadPPSSettings()
		{
		}
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.InitializeComponent();
				this.oem6 = VeltaVel.Instance;
				this.DataContainer.DataContext = this.oem6;
			}
			catch(Exception exC)
			{
				EventLogger.TheEventLog.ReportEvent("System", "Caught Exception", exC.ToString(), EventType.Error);
			}
		}
		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
		}


		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			EditPPSSettingsPage edit = new EditPPSSettingsPage();
			// EditPPSSettingsPage adds this index as a prefix to its title when it loads.
			edit.PageIndex = DeviceWindow.Navigator.CurrentIndex;
			edit.Show();
		}

	}
}
