/*
 * Builds the status page as a scroller of four status subpages, giving the scroller the window's
 * shared navigator before the pages are added.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.AddInViews;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SolviTix
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : Page
    {
        private ICorrectionDevice norvevo = AddInUI.Instance.Norvevo;
        
        public StatusPage()
        {
            InitializeComponent();
            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            // Entries are added in sequence, and the last three also pass a second, shorter text
            // containing a line break.
            scroller.AddPage("StatusPages/DetailedStatus.xaml", "Device Status");
            scroller.AddPage("StatusPages/Status1-ModuleInformation.xaml", "Module Info", "Module\ninfo");  
            scroller.AddPage("StatusPages/Status2-Channel1.xaml", "Chan 1 Monitor", "Chan 1");  
            scroller.AddPage("StatusPages/Status3-Channel2.xaml", "Chan 2 Monitor", "Chan 2");  
        }
    }
}
