/*
 * Builds the target-item editing control. After the XAML loads, a TextTracker with MSBeforeChange
 * set to 100.0 is given the name, range and bearing boxes plus the degree, minute and second boxes
 * for latitude and longitude. SelectionHolder fills the two hemisphere combo boxes with N/S and
 * E/W, and each label is paired with the same string as its value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Dravonix.Work;
using IXMETRA;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for ConfigTargetItemView.xaml
    /// </summary>
    public partial class ConfigTargetItemView : UserControl
    {
        TextTracker textTracker;

        public ConfigTargetItemView()
        {
            // This must run first because it creates the named boxes that the later calls pass in.
            InitializeComponent();

            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100.0;
            textTracker.AddBox(this.textBoxName);
            textTracker.AddBox(this.textBoxRange);
            textTracker.AddBox(this.textBoxBearing);
            textTracker.AddBox(this.textBoxLatDeg);
            textTracker.AddBox(this.textBoxLatMin);
            textTracker.AddBox(this.textBoxLatSec);
            textTracker.AddBox(this.textBoxLonDeg);
            textTracker.AddBox(this.textBoxLonMin);
            textTracker.AddBox(this.textBoxLonSec);

            SelectionHolder.AddSelector(this.comboBoxNS, "N", "N");
            SelectionHolder.AddSelector(this.comboBoxNS, "S", "S");
            SelectionHolder.AddSelector(this.comboBoxEW, "E", "E");
            SelectionHolder.AddSelector(this.comboBoxEW, "W", "W");

        }
    }
}
