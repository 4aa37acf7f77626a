/*
 * Builds the status scroller when the page loads: it is tied to the owning device window's
 * navigator, then given three status pages, each by XAML path and title, two of them with a third,
 * shorter string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.HemisphereSBX4
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : Page
    {
        public StatusPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            scroller.NavBar = DeviceWindow.Find(this).Navigator;
            AddPages();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void AddPages()
        {
            // Pages are added in this order, with the detailed status first.
            scroller.AddPage("StatusPages/DetailedStatus.xaml", "Device Status");
            scroller.AddPage("StatusPages/Status1-General.xaml", "Module Info", "Module\ninfo");
            scroller.AddPage("StatusPages/Status2-PrimaryChannel.xaml", "Channel Monitor", "Channel");
        }
    }
}
