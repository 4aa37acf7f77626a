using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using IXMETRA;
using Dravonix.Model;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for DARKConfigMOTIONView.xaml
    /// </summary>
    public partial class DARKConfigMOTIONView : UserControl
    {
        TextTracker textTracker;

        public DARKConfigMOTIONView()
        {
            InitializeComponent();

            // The speed limits and radius are tracked. The two combo boxes are not added to the
            // tracker.
            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100.0;
            textTracker.AddBox(this.textBoxMinSpeed);
            textTracker.AddBox(this.textBoxMaxSpeed);
            textTracker.AddBox(this.textBoxRadius);

            this.InitBubbleTrailBoxes();
        }

        /// <summary>
        /// Each label is the shown text and the second argument is its enum value. Change them
        /// together, for example "5" pairs with n5.
        /// </summary>
        private void InitBubbleTrailBoxes()
        {
            //          comboBoxLength
            SelectionHolder.AddSelector(this.comboBoxLength, "Zero", BubblePlotRange.Zero);
            // The length options appear in the order added: Zero, 5, 10, 15.
            SelectionHolder.AddSelector(this.comboBoxLength, "5", BubblePlotRange.n5);
            SelectionHolder.AddSelector(this.comboBoxLength, "10", BubblePlotRange.n10);
            SelectionHolder.AddSelector(this.comboBoxLength, "15", BubblePlotRange.n15);

            //          comboBoxInterval
            SelectionHolder.AddSelector(this.comboBoxInterval, "1 second", BubblePlotInterval.s1);
            // There are seven intervals from 1 to 30 seconds. Each label's number matches its enum
            // name, for example "25 seconds" is s25.
            SelectionHolder.AddSelector(this.comboBoxInterval, "5 seconds", BubblePlotInterval.s5);
            SelectionHolder.AddSelector(this.comboBoxInterval, "10 seconds", BubblePlotInterval.s10);
            SelectionHolder.AddSelector(this.comboBoxInterval, "15 seconds", BubblePlotInterval.s15);
            SelectionHolder.AddSelector(this.comboBoxInterval, "20 seconds", BubblePlotInterval.s20);
            SelectionHolder.AddSelector(this.comboBoxInterval, "25 seconds", BubblePlotInterval.s25);
            SelectionHolder.AddSelector(this.comboBoxInterval, "30 seconds", BubblePlotInterval.s30);
        }
    }
}
