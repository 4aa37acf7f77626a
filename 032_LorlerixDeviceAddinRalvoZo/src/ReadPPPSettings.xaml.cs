/*
 * Read-only page that binds its DataContainer to the shared VeltaVel instance on load, logging any
 * failure to the system event log. Its Edit button opens EditPPPSettingsPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Logging;


namespace Lorlerix.DeviceAddin.RalvoZo
{
	public partial class ReadPPPSettings : Page
	{
		private VeltaVel oem6;    
		public ReadPPPSettings()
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

		private void Edit_Click( object sender, RoutedEventArgs e )
		{
			EditPPPSettingsPage edit = new EditPPPSettingsPage();
			// Passes the navigator's current index to the new window as its PageIndex.
			edit.PageIndex = DeviceWindow.Navigator.CurrentIndex;
			edit.Show();
		}

	}
}
