/*
 * Status page that fills its scroller with the five info pages. The constructor gives the scroller
 * the shared navigation and then adds the pages.
 */
using Lorlerix.API;
using System.Windows;

using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : Page
    {
        public StatusPage()
        {
            InitializeComponent();
            // This reads the static set by the DeviceWindow constructor, so that window must be
            // created before this page.
            this.scroller.NavBar = DeviceWindow.Navigator;
            this.AddPages();
        }

        void AddPages()
        {

            // Pages appear in the order they are added here. Only the first two get a third,
            // shorter label.
            scroller.AddPage("Info1Page.xaml", "General Info", "Gen.\nInfo");
            scroller.AddPage("Info2Page.xaml", "Position Info", "Posn.\nInfo");
            scroller.AddPage("Info3Page.xaml", "DOP Values");
            scroller.AddPage("Info4Page.xaml", "DOP Mask Values");
            scroller.AddPage("Info5Page.xaml", "Max Values");

        }
    }
}
