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
        /// together, for example "5" pairs with Five.
        /// </summary>
        private void InitBubbleTrailBoxes()
        {
            //          comboBoxLength
            this.comboBoxLength.AddSelector("Zero", BubblePlotRange.Zero);
            // The length options appear in the order added: Zero, 5, 10, 15.
            this.comboBoxLength.AddSelector("5", BubblePlotRange.Five);
            this.comboBoxLength.AddSelector("10", BubblePlotRange.Ten);
            this.comboBoxLength.AddSelector("15", BubblePlotRange.Fifteen);

            //          comboBoxInterval
            this.comboBoxInterval.AddSelector("1 second", BubblePlotInterval.OneSecond);
            // There are seven intervals from 1 to 30 seconds. Each label's number matches its enum
            // name, for example "25 seconds" is TwentyFiveSeconds.
            this.comboBoxInterval.AddSelector("5 seconds", BubblePlotInterval.FiveSeconds);
            this.comboBoxInterval.AddSelector("10 seconds", BubblePlotInterval.TenSeconds);
            this.comboBoxInterval.AddSelector("15 seconds", BubblePlotInterval.FifteenSeconds);
            this.comboBoxInterval.AddSelector("20 seconds", BubblePlotInterval.TwentySeconds);
            this.comboBoxInterval.AddSelector("25 seconds", BubblePlotInterval.TwentyFiveSeconds);
            this.comboBoxInterval.AddSelector("30 seconds", BubblePlotInterval.ThirtySeconds);
        }
    }
}
