namespace Dravonix.View {
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Dravonix.Model;
    using IXMETRA;
    using IXMETRA.Windows;
    using IXMETRA.Windows.Controls;


    // $BEGINIGNORE$
    public partial class ConfigMOTIONViewTest : UserControl {
        // $ENDIGNORE$

        private TextTracker textTracker;

        public ConfigMOTIONViewTest() {
            this.InitializeComponent();

            this.textTracker = new TextTracker();
            // The three boxes added below share this tracker and its MSBeforeChange setting.
            this.textTracker.MSBeforeChange = 100;

            this.textTracker.AddBox(this.textBoxMinSpeed);
            this.textTracker.AddBox(this.textBoxMaxSpeed);
            this.textTracker.AddBox(this.textBoxRadius);

            this.InitBubbleTrailBoxes();
        }

        private void InitBubbleTrailBoxes() {
            // Items appear in call order; each label is shown and its enum value is held behind
            // it, so the two must be kept in step by hand.
            SelectionHolder.AddSelector(this.comboBoxLength, "Zero", BubblePlotRange.Zero);
            SelectionHolder.AddSelector(this.comboBoxLength, "5", BubblePlotRange.Five);
            SelectionHolder.AddSelector(this.comboBoxLength, "10", BubblePlotRange.Ten);
            SelectionHolder.AddSelector(this.comboBoxLength, "15", BubblePlotRange.Fifteen);

            // Seven choices from 1 to 30 seconds; the label text is independent of the enum name,
            // so renaming one does not change the other.
            SelectionHolder.AddSelector(this.comboBoxInterval, "1 second", BubblePlotInterval.OneSec);
            SelectionHolder.AddSelector(this.comboBoxInterval, "5 seconds", BubblePlotInterval.FiveSec);
            SelectionHolder.AddSelector(this.comboBoxInterval, "10 seconds", BubblePlotInterval.TenSec);
            SelectionHolder.AddSelector(this.comboBoxInterval, "15 seconds", BubblePlotInterval.FifteenSec);
            SelectionHolder.AddSelector(this.comboBoxInterval, "20 seconds", BubblePlotInterval.TwentySec);
            SelectionHolder.AddSelector(this.comboBoxInterval, "25 seconds", BubblePlotInterval.TwentyFiveSec);
            SelectionHolder.AddSelector(this.comboBoxInterval, "30 seconds", BubblePlotInterval.ThirtySecs);
        }

    }

}
