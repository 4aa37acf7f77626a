/*
 * Builds the configuration page: after XAML setup it gives the scroller the shared static
 * navigator and registers one page, the RX configuration page, with it.
 */
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Topcon112T
{
	public partial class ConfigPage : Page
	{
		public ConfigPage()
		{
			this.InitializeComponent();
			this.scroller.NavBar = DeviceWindow.Navigator;
			AddPages();
		}

		private void AddPages()
		{
            this.scroller.AddPage("ReadRxConfigurationPage.xaml" , "RX Config", "RX\nConfig");
		}
	}
}
