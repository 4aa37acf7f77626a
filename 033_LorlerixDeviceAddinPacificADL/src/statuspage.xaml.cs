using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.DeviceAddin.PacificADL
{
    /// <summary>
    /// Interaction logic for the StatusPage (the page you can scroll through to access the status pages)
    /// </summary>
    public partial class StatusPage : Page
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StatusPage()
        {
            InitializeComponent();
            // Relies on DeviceWindow having set the static Navigator before this page is created.
            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        /// <summary>
        /// Adds status pages to the scroller
        /// </summary>
        private void AddPages()
        {
            // Pages appear in the scroller in the order they are added here; the optional third
            // argument is a shorter label with line breaks.
            scroller.AddPage("StatusPages/DetailedStatus.xaml", "Device Status");
            scroller.AddPage("StatusPages/Status1-ModuleInformation.xaml", "Module Info", "Module\nInfo");
            scroller.AddPage("StatusPages/Status2-DeviceSummary.xaml", "Tuning Summary", "Tuning\nSummary");
            scroller.AddPage("StatusPages/Status3-Channels.xaml", "Channel Monitor", "Channel");
        }
    }
}
