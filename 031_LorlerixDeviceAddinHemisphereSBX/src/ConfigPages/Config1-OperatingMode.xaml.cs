/*
 * Fills the operating-mode picker when the page loads: the viewer is bound to the add-in's
 * Hemisphere device and offered MANUAL and AUTOMATIC, plus AUTODIST only when the application runs
 * in Advanced mode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.HemisphereSBX4.ConfigPages
{
    /// <summary>
    /// Interaction logic for Config1_OperatingMode.xaml
    /// </summary>
    public partial class Config1OperatingMode : Page
    {
        public Config1OperatingMode()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var window = DeviceWindow.Find(this);
            var addIn = window.AddIn;
            var correction = addIn.Hemisphere;
            modeViewer.Device = correction;

            var modes = new List<string>();
            modes.Add("MANUAL");
            modes.Add("AUTOMATIC");
            // In any other application mode the list stays at two entries, so AUTODIST cannot be
            // picked.
            if (Settings.App.Mode == LD6Mode.Advanced)
                modes.Add("AUTODIST");
            modeViewer.PossibleModes = modes;

            // Gives the viewer this page's current navigator position.
            modeViewer.EditorPageIndex = window.Navigator.CurrentIndex;
        }
    }
}
