/*
 * Code-behind for a user control that registers its nine text boxes (name, range, bearing, and the
 * latitude and longitude degree, minute and second fields) with a single tracker, and fills the
 * two hemisphere combo boxes with the N/S and E/W choices.
 */
namespace Dravonix.View {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Ink;

    public partial class ConfigTargetItemViewDARK : UserControl {

        IXMETRA.TextTracker textTracker;

        public ConfigTargetItemViewDARK() {
            // This call must come first, because it creates the named text boxes and combo boxes
            // used below; before it they are null.
            this.InitializeComponent();

            textTracker = new IXMETRA.TextTracker();
            // This is set before any box is added, so the same value is in place for every box
            // registered below.
            textTracker.MSBeforeChange = 100;
            textTracker.AddBox(this.textBoxName);
            textTracker.AddBox(this.textBoxRange);
            textTracker.AddBox(this.textBoxBearing);
            textTracker.AddBox(this.textBoxLatDeg);
            textTracker.AddBox(this.textBoxLatMin);
            textTracker.AddBox(this.textBoxLatSec);
            textTracker.AddBox(this.textBoxLonDeg);
            textTracker.AddBox(this.textBoxLonMin);
            textTracker.AddBox(this.textBoxLonSec);

            IXMETRA.SelectionHolder.AddSelector(this.comboBoxNS, "N", "N");
            IXMETRA.SelectionHolder.AddSelector(this.comboBoxNS, "S", "S");
            IXMETRA.SelectionHolder.AddSelector(this.comboBoxEW, "E", "E");
            IXMETRA.SelectionHolder.AddSelector(this.comboBoxEW, "W", "W");
        }
    }
}
