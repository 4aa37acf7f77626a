/*
 * Builds the configuration page list for a correction device and keeps it in step with the
 * device's operating mode. On load it connects the page's scroller to the window's navigator and
 * subscribes to two events: the device's operating-mode changes and the GGA monitor's status
 * changes. It then adds the fixed operating-mode page. Each of those events re-reads the mode,
 * adding the station and manual tuning pages when it is MANUAL and removing them otherwise.
 * Unloading drops both subscriptions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.AddInViews;
using Lorlerix.API.Logging;
using Lorlerix.Utils;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.DeviceAddin.HemisphereSBX4
{
    /// <summary>
    /// Interaction logic for ConfigPage.xaml
    /// </summary>
    public partial class ConfigPage : Page
    {
        /// <summary>
        /// Both fields are set in Page_Loaded and used by the handlers and Page_Unloaded, so they
        /// are not valid before the page loads.
        /// </summary>
        private ICorrectionDeviceConfig hemiSBX;
        private IStatusMonitor ggaMonitor;

        public ConfigPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DeviceWindow window = DeviceWindow.Find(this);
            this.scroller.NavBar = window.Navigator;

            hemiSBX = window.AddIn.Hemisphere;
            ggaMonitor = window.AddIn.StatusMonitors.GGAMonitor;

            hemiSBX.OperatingModeChanged += new DataUpdateHandler(hemiSBX_OperatingModeChanged);
            
            ggaMonitor.StatusChange += new MonitorChangeHandler(ggaMonitor_StatusChange);

            AddPages();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing with a new delegate works because delegates with the same target and
            // method compare equal.
            hemiSBX.OperatingModeChanged -= new DataUpdateHandler(hemiSBX_OperatingModeChanged);
            ggaMonitor.StatusChange -= new MonitorChangeHandler(ggaMonitor_StatusChange);
        }

        private void AddPages()
        {
            this.scroller.AddPage("ConfigPages/Config1-OperatingMode.xaml", "Operating Mode", "Set Op.\nMode");
            UpdateVariableConfigPageList();
        }
        private void hemiSBX_OperatingModeChanged()
        {
            UpdateVariableConfigPageList();
        }
        private void ggaMonitor_StatusChange(IStatusMonitor monitor)
        {
            UpdateVariableConfigPageList();
        }

        private void UpdateVariableConfigPageList()
        {
            string opMode = hemiSBX.OperatingMode;
            // This comparison is exact and case-sensitive, so any other value, including null,
            // removes the tuning pages.
            if (opMode == "MANUAL")
            {
                this.scroller.AddPage("ConfigPages/Config2-StationTune.xaml", "Station Tuning");
                this.scroller.AddPage("ConfigPages/Config3-ManualTune.xaml", "Manual Tuning");
            }
            else
            {
                this.scroller.RemovePage("ConfigPages/Config2-StationTune.xaml");
                this.scroller.RemovePage("ConfigPages/Config3-ManualTune.xaml");
            }
        }
    }
}
