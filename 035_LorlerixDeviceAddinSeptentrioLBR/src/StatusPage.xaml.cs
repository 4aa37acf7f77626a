/*
 * Builds the status page: it gives its page scroller the device window's shared navigator and
 * registers two sub-pages, device status and module info.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StatusMonitor;
using static IXMETRA.Timer;
using Infrastructure = Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public StatusPage()
        {
            InitializeComponent();

            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            scroller.AddPage("StatusPages/Info2Page.xaml", "Device Status");
            // Unlike the first page, this one passes a third argument, which holds an embedded
            // newline.
            scroller.AddPage("StatusPages/Info1Page.xaml", "Module Info", "Module\ninfo");
        }
    }
}
