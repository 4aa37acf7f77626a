/*
 * Code-behind for the ConfigIMULD6View user control: once its XAML is loaded, it hands
 * textBoxIdent to a TextTracker, setting MSBeforeChange to 100 first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IXMETRA;
using Dravonix.Model;
using Dravonix.Work;

namespace Dravonix.View
{
    public partial class ConfigIMULD6View : UserControl
    {
        // Private
        TextTracker textTracker;

        public ConfigIMULD6View()
        {
            // This call must come first because it creates textBoxIdent from the XAML, so AddBox
            // would otherwise receive null.
            InitializeComponent();
            // Setup general tracking text changes
            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100;
            textTracker.AddBox(textBoxIdent);
        }
    }
}
