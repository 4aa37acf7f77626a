/*
 * Fills a page scroller with three status sub-pages and gives it the window's shared navigator.
 */
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    public partial class StatusPage
    {
        public StatusPage()
        {
            this.InitializeComponent();
            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            // The sub-pages are added in this order: device status, module info, then SV info.
            scroller.AddPage("StatusPages/Info5Page.xaml", "Device Status");
            scroller.AddPage("StatusPages/Info1Page.xaml", "Module Info");
            scroller.AddPage("StatusPages/Info2Page.xaml", "SV Info");
        }
    }
}
