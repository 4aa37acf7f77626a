/*
 * Motion configuration test panel that registers its minimum speed, maximum speed and radius text
 * boxes with a text tracker. It also fills the bubble trail length and interval combo boxes with
 * their choices.
 */
namespace Dravonix.View {
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Dravonix.Model;
    using IXMETRA;


    // $BEGINIGNORE$
    public partial class ConfigMOTIONViewTest : UserControl {
        // $ENDIGNORE$

        private TextTracker textTracker;

        public ConfigMOTIONViewTest() {
            this.InitializeComponent();

            // One tracker is shared by all three boxes, and its MSBeforeChange is set to 100
            // before any box is added.
            this.textTracker = new TextTracker();
            this.textTracker.MSBeforeChange = 100;

            this.textTracker.AddBox(this.textBoxMinSpeed);
            this.textTracker.AddBox(this.textBoxMaxSpeed);
            this.textTracker.AddBox(this.textBoxRadius);

            this.InitBubbleTrailBoxes();
        }

        private void InitBubbleTrailBoxes() {
            // Each call pairs a display label with a BubblePlotRange value, giving four lengths
            // from Zero to 15.
            SelectionHolder.AddSelector(this.comboBoxLength, "Zero", BubblePlotRange.Zero);
            SelectionHolder.AddSelector(this.comboBoxLength, "5", BubblePlotRange.n5);
            SelectionHolder.AddSelector(this.comboBoxLength, "10", BubblePlotRange.n10);
            SelectionHolder.AddSelector(this.comboBoxLength, "15", BubblePlotRange.n15);

            // Seven interval choices, from 1 to 30 seconds, are each tied to the matching
            // BubblePlotInterval value.
            SelectionHolder.AddSelector(this.comboBoxInterval, "1 second", BubblePlotInterval.s1);
            SelectionHolder.AddSelector(this.comboBoxInterval, "5 seconds", BubblePlotInterval.s5);
            SelectionHolder.AddSelector(this.comboBoxInterval, "10 seconds", BubblePlotInterval.s10);
            SelectionHolder.AddSelector(this.comboBoxInterval, "15 seconds", BubblePlotInterval.s15);
            SelectionHolder.AddSelector(this.comboBoxInterval, "20 seconds", BubblePlotInterval.s20);
            SelectionHolder.AddSelector(this.comboBoxInterval, "25 seconds", BubblePlotInterval.s25);
            SelectionHolder.AddSelector(this.comboBoxInterval, "30 seconds", BubblePlotInterval.s30);
        }

    }

}
