/*
 * Sets up the vessel configuration control. The constructor loads the XAML, gives the FWD, STB,
 * width and length boxes to a TextTracker held in a field, then fills refPointBox through
 * AddComboBoxItems with two labels paired to VesselRefPoint values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using IXMETRA;

using Dravonix.Work;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for ConfigVESSELTabViewDARK.xaml
    /// </summary>
    public partial class ConfigVESSELTabViewDARK : UserControl
    {
        /// <summary>
        /// The labels are display text. "Centre" is tied to VesselRefPoint.Centre.
        /// </summary>
        void AddComboBoxItems()
        {
            SelectionHolder.AddSelector(refPointBox, "Antenna", VesselRefPoint.Antenna);
            SelectionHolder.AddSelector(refPointBox, "Centre", VesselRefPoint.Centre);
        }

        TextTracker textTracker;

        public ConfigVESSELTabViewDARK()
        {
            // This runs before the AddBox calls and AddComboBoxItems, because refPointBox and the
            // text boxes come from the XAML.
            this.InitializeComponent();

            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100.0;
            textTracker.AddBox(this.textBoxFWD);
            textTracker.AddBox(this.textBoxSTB);
            textTracker.AddBox(this.textBoxWidth);
            textTracker.AddBox(this.textBoxLength);

            AddComboBoxItems();

        }
    }
}
