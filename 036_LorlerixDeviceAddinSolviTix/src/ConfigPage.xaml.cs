/*
 * Manages which configuration pages the scroller shows, based on the device's operating mode. On
 * load it adds the operating mode page, then subscribes to OperatingModeChanged and applies the
 * current mode at once. Each mode change swaps in the HF pages, the MF pages or no tuning pages.
 * Every page is pinned to a slot from fixedIndex after it is added, so the tab order stays the
 * same whichever mode added it. Unloading drops the subscription so a later load does not attach
 * the handler twice.
 */
using System.Collections.Generic;
using System.Windows;
using Lorlerix.Device.Generic.UI;
using System.Windows.Controls;
using IXMETRA.Coord;
using Lorlerix.DeviceAddin.SolviTix.ConfigPages;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.DeviceAddin.SolviTix
{
    /// <summary>
    /// Configuration settings page
    /// </summary>
    public partial class ConfigPage : Page
    {
        #region ConfigPage id's

        /// <summary>
        /// Fixed tab index per page
        /// </summary>
        static Dictionary<string, int> fixedIndex;

        #endregion

        #region Fixed tab order per instrument

        /// <summary>
        /// Fills the slot table once for the type, before any instance uses it. Keys are the page
        /// path constants; slot 1 is operating mode, 2 to 5 are MF and 6 to 8 are HF. A page path
        /// missing from this table would make the fixedIndex lookups below throw
        /// KeyNotFoundException.
        /// </summary>
        static ConfigPage()
        {
            fixedIndex = new Dictionary<string, int>();

            fixedIndex[OperatingModePage] = 1;

            fixedIndex[MFStationTunePage1] = 2;
            fixedIndex[MFStationTunePage2] = 3;

            fixedIndex[MFManualTunePage1] = 4;
            fixedIndex[MFManualTunePage2] = 5;

            fixedIndex[HFStationTunePage] = 6;
            fixedIndex[HFManualTunePage1] = 7;
            fixedIndex[HFManualTunePage2] = 8;
        }

        #endregion

        /// <summary>
        /// Read at construction; AddInUI.Instance throws InvalidOperationException if the add-in
        /// does not exist yet.
        /// </summary>
        private ICorrectionDevice norvevo = AddInUI.Instance.Norvevo;
        private IStatusMonitor ggaMonitor = AddInUI.Instance.StatusMonitors.GGAMonitor;
        #region ConfigPage setup infrastructure

        /// <summary>
        /// Page constructor
        /// </summary>
        public ConfigPage()
        {
            InitializeComponent();
            scroller.NavBar = DeviceWindow.Navigator;
        }

        //We have to add in the mode dependent pages
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            /***** Add in Operating Mode Page *****/
            scroller.AddPage(OperatingModePage, OperatingModeTitle, OperatingModeLabel);
            scroller.SetPageIndex(OperatingModePage, fixedIndex[OperatingModePage]);

            /***** Add in Mode Dependent Pages ******/
            norvevo.OperatingModeChanged += AddModeDependentPages;
            // Called directly because the event only fires on a later change, and the current mode
            // still needs its pages.
            AddModeDependentPages();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscription in Page_Loaded; without it the handler would keep
            // running on mode changes after the page leaves and would be added again on the next
            // load.
            norvevo.OperatingModeChanged -= AddModeDependentPages;
        }

        #endregion

        #region ConfigPage titles indexed by System

        //Operating mode
        const string OperatingModePage = "ConfigPages/ConfigOperatingMode.xaml";
        const string OperatingModeTitle = "Operating Mode";
        const string OperatingModeLabel = "Set Op.\nMode";

        //MF Manual Tune
        const string MFManualTunePage1 = "ConfigPages/ConfigManualTune1.xaml";
        const string MFManualTunePage2 = "ConfigPages/ConfigManualTune2.xaml";

        const string MFStationTunePage1 = "ConfigPages/ConfigMFStationTune1.xaml";
        const string MFStationTuneTitle1 = "Stn tune: CH1";
        const string MFStationTuneLabel1 = "Station\ntune - 1";

        const string MFStationTunePage2 = "ConfigPages/ConfigMFStationTune2.xaml";
        const string MFStationTuneTitle2 = "Stn tune: CH2";
        const string MFStationTuneLabel2 = "Station\ntune: 2";

        //HF Manual Tune
        const string HFStationTunePage = "ConfigPages/ConfigHFStationTune.xaml";
        const string HFStationTuneTitle = "Station Tune";
        const string HFStationTuneLabel = "Station\nTune";

        const string HFManualTunePage1 = "ConfigPages/ConfigHFManualTune1.xaml";
        const string HFManualTunePage2 = "ConfigPages/ConfigHFManualTune2.xaml";

        //Same naming for MF/HF due to overlap issues
        const string ManualTuneTitle1 = "Man tune: CH1";
        /// <summary>
        /// The MF and HF manual tune pages share these titles and labels. Each Enable method
        /// removes the other mode's pages, so the two sets are not shown together.
        /// </summary>
        const string ManualTuneLabel1 = "Man\ntune: 1";

        const string ManualTuneTitle2 = "Man tune: CH2";
        const string ManualTuneLabel2 = "Man\ntune: 2";

        /// <summary>
        /// Adds pages visible when system is in HF mode and removes pages that may relate to MF mode
        /// </summary>
        public void EnableHFTuning()
        {
            scroller.AddPage(HFStationTunePage, HFStationTuneTitle, HFStationTuneLabel);
            scroller.AddPage(HFManualTunePage1, ManualTuneTitle1, ManualTuneLabel1);
            scroller.AddPage(HFManualTunePage2, ManualTuneTitle2, ManualTuneLabel2);
            // HF pages take slots 6 to 8, after the operating mode page at 1, whatever order they
            // were added in.
            scroller.SetPageIndex(HFStationTunePage, fixedIndex[HFStationTunePage]);
            scroller.SetPageIndex(HFManualTunePage1, fixedIndex[HFManualTunePage1]);
            scroller.SetPageIndex(HFManualTunePage2, fixedIndex[HFManualTunePage2]);

            //remove any stuff relating to MF mode only
            scroller.RemovePage(MFStationTunePage1);
            scroller.RemovePage(MFStationTunePage2);

            scroller.RemovePage(MFManualTunePage1);
            scroller.RemovePage(MFManualTunePage2);
        }
        
        /// <summary>
        /// Removes all HF and MF tuning pages
        /// </summary>
        public void DisableTuning()
        {
            // Used for MF AUTODIST, which leaves the operating mode page as the only page this
            // class has added.
            scroller.RemovePage(HFStationTunePage);
            scroller.RemovePage(HFManualTunePage1);
            scroller.RemovePage(HFManualTunePage2);

            scroller.RemovePage(MFStationTunePage1);
            scroller.RemovePage(MFStationTunePage2);

            scroller.RemovePage(MFManualTunePage1);
            scroller.RemovePage(MFManualTunePage2);
        }

        /// <summary>
        /// Adds pages that are visible when system is in MF mode and removes HF ones
        /// </summary>
        public void EnableMFTuning()
        {
            // HF pages are removed before the MF set is added, the reverse of the order in
            // EnableHFTuning.
            scroller.RemovePage(HFStationTunePage);
            scroller.RemovePage(HFManualTunePage1);
            scroller.RemovePage(HFManualTunePage2);

            scroller.AddPage(MFStationTunePage1, MFStationTuneTitle1, MFStationTuneLabel1);
            scroller.AddPage(MFStationTunePage2, MFStationTuneTitle2, MFStationTuneLabel2);
            scroller.SetPageIndex(MFStationTunePage1, fixedIndex[MFStationTunePage1]);
            scroller.SetPageIndex(MFStationTunePage2, fixedIndex[MFStationTunePage2]);

            scroller.AddPage(MFManualTunePage1, ManualTuneTitle1, ManualTuneLabel1);
            scroller.AddPage(MFManualTunePage2, ManualTuneTitle2, ManualTuneLabel2);

            scroller.SetPageIndex(MFManualTunePage1, fixedIndex[MFManualTunePage1]);
            scroller.SetPageIndex(MFManualTunePage2, fixedIndex[MFManualTunePage2]);
        }

        /// <summary>
        /// Maps the mode string to a page set by exact, case-sensitive comparison. Any value other
        /// than HF and MF AUTODIST, including null or an unknown string, takes the MF branch; for
        /// example "MF AUTOAGC" calls EnableMFTuning.
        /// </summary>
        private void AddModeDependentPages()
        {
            if (norvevo.OperatingMode == "HF")
            {
                EnableHFTuning();
            }
            else if (norvevo.OperatingMode == "MF AUTODIST")
            {
                DisableTuning();
            }
            else //MF, MF & MF AUTOAGC
            {
                EnableMFTuning();
            }
        }
        #endregion


    }
}
