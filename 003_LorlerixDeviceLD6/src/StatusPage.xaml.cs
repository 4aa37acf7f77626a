/*
 * Builds the status section as a page scroller wired to the device navigator. It registers the
 * version, fan, temperature and resource pages by XAML path, each with a full title and a short
 * label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.LD6.StatusPages;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.LD6
{
	/// <summary>
	/// StatusPage.xaml の相互作用ロジック
	/// </summary>
	public partial class StatusPage : Page
	{
		public StatusPage()
		{
			InitializeComponent();
			this.scroller.NavBar = DeviceWindow.Navigator;
			this.AddPages();
		}

		private void AddPages()
		{
			// The third argument is a short label whose newline splits it over two lines.
			this.scroller.AddPage("StatusPages/ReadVersionPage.xaml", "Version", "Version");
			this.scroller.AddPage("StatusPages/ReadFanPage.xaml", "Fan Readings", "Fan\nReadings");
			this.scroller.AddPage("StatusPages/ReadTempPage.xaml", "Temp. Readings", "Temp.\nReadings");
			this.scroller.AddPage("StatusPages/ResourceMonitorPage.xaml", "System Resources", "System\nResources");
			this.scroller.BackButtonMargin = new Thickness(3.0);
			this.scroller.NextButtonMargin = new Thickness(3.0);
		}
    }
}
