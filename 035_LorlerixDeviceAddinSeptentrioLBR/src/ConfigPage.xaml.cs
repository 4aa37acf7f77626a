/*
 * Builds the configuration page: it gives its page scroller the device window's shared navigator,
 * then registers three sub-pages for stations, beams and user beams.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

using Infrastructure = Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for ConfigPage.xaml
    /// </summary>
    public partial class ConfigPage
    {
        public ConfigPage()
        {
            InitializeComponent();

            // Set before AddPages, so the scroller already has its navigator when the pages are
            // registered.
            scroller.NavBar = DeviceWindow.Navigator;

            AddPages();
            
        }

        private void AddPages()
        {
            scroller.AddPage("ConfigPages/ReadStationListPage.xaml", "Station Config", "Stations");
            scroller.AddPage("ConfigPages/ReadBeamPage.xaml", "Beam Config", "Beams");
            scroller.AddPage("ConfigPages/ReadUserBeams.xaml", "User Beams");
        }
    }
}
