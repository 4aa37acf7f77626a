/*
 * Builds the status scroller, linked to the device window's navigator, with three pages added in
 * this order: Device Status (Info5Page), Module Info (Info1Page) and SV Info (Info2Page).
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Device;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : Page
    {
        public StatusPage()
        {
            InitializeComponent();
            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            scroller.AddPage("Info5Page.xaml", "Device Status");
            scroller.AddPage("Info1Page.xaml", "Module Info");
            scroller.AddPage("Info2Page.xaml", "SV Info");
        }
    }
}
