/*
 * Edits the receiver's heading offset using a six-column text wheel: a sign column followed by the
 * digits of a value shaped like 000.00. The constructor splits the current offset into those
 * columns and records it as the baseline. Each wheel change re-reads the columns, allows Enter
 * only for a changed value of at most 180, and shows the error otherwise. Enter sends a
 * HEADINGOFFSET command to the device and locks the page until the device reports the new offset,
 * which then becomes the next baseline.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Lorlerix.API.Device;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.VeltaVel;
using IXMETRA.IO;
using IXMETRA.Coord;
using Lorlerix.LD6.Infrastructure;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for EditHeadingCOSettings.xaml
    /// </summary>
    public partial class EditHeadingCOSettingsPage : StaticLD6LCDWindow
    {
        public Navigation nav;
        string currentSign = "+";
        VeltaVel oem6;
        private double originalOffset;
        private string originalSign;

        public EditHeadingCOSettingsPage()
        {
            InitializeComponent();
            oem6 = VeltaVel.Instance;
            DataContainer.DataContext = oem6; 
 
            // Initialise Value conversion
            double val = oem6.Control.HeadOffset.Value.Value;
            // Holds the starting entry of the sign column: 0 selects "+" and 1 selects "-". A
            // negative offset is kept as its magnitude plus that sign.
            int frequency = 0;
            if (val < 0)
            {
                val = val * -1;
                currentSign = "-";
                frequency = 1;
            }

            // The six columns are sign, hundreds (0-1), tens, units with its point, tenths and
            // hundredths; the two numbers passed with each list below are its starting entry and
            // column position.
            offsetEdit.initialiseExtendedTextWheel(6);
            
            // Load sign
            offsetEdit.loadList(
                new ObservableCollection<TextWheelItem>
                            {
                                new TextWheelItem("+"),
                                new TextWheelItem("-")
                                
                            }, frequency, 0, "");


            // Create 000.00
            string currentIndex = String.Format("{0:000.00}", val);
            // For example, 12.5 formats as "012.50", so the columns start at 0, 1, "2.", 5 and 0;
            // character 3 is the point and is skipped because the units column already carries it.
            char[] currentArray = currentIndex.ToCharArray();
            
            // Load 1st 0-1
            offsetEdit.loadList(
                new ObservableCollection<TextWheelItem>
                            {
                                new TextWheelItem("0"),
                                new TextWheelItem("1"),
                                
                            }, Convert.ToInt32(currentArray[0].ToString()), 1, "");

            
            // Load 2nd 0-9
            offsetEdit.loadList(
                new ObservableCollection<TextWheelItem>
                            {
                                new TextWheelItem("0"),
                                new TextWheelItem("1"),
                                new TextWheelItem("2"),
                                new TextWheelItem("3"),
                                new TextWheelItem("4"),
                                new TextWheelItem("5"),
                                new TextWheelItem("6"),
                                new TextWheelItem("7"),
                                new TextWheelItem("8"),
                                new TextWheelItem("9")
                                
                            }, Convert.ToInt32(currentArray[1].ToString()), 2, "");
            

            // Load decimal place
            offsetEdit.loadList(
                new ObservableCollection<TextWheelItem>
                            {
                                new TextWheelItem("0."),
                                new TextWheelItem("1."),
                                new TextWheelItem("2."),
                                new TextWheelItem("3."),
                                new TextWheelItem("4."),
                                new TextWheelItem("5."),
                                new TextWheelItem("6."),
                                new TextWheelItem("7."),
                                new TextWheelItem("8."),
                                new TextWheelItem("9.")
                                
                            }, Convert.ToInt32(currentArray[2].ToString()), 3, "");  //Take the decimal out

            // Load 1st DP 0-9
            offsetEdit.loadList(
                new ObservableCollection<TextWheelItem>
                        {
                                new TextWheelItem("0"),
                                new TextWheelItem("1"),
                                new TextWheelItem("2"),
                                new TextWheelItem("3"),
                                new TextWheelItem("4"),
                                new TextWheelItem("5"),
                                new TextWheelItem("6"),
                                new TextWheelItem("7"),
                                new TextWheelItem("8"),
                                new TextWheelItem("9")
                                
                        }, Convert.ToInt32(currentArray[4].ToString()), 4, "");

            // Load 2nd DP 0-9
            offsetEdit.loadList(
                new ObservableCollection<TextWheelItem>
                        {
                                new TextWheelItem("0"),
                                new TextWheelItem("1"),
                                new TextWheelItem("2"),
                                new TextWheelItem("3"),
                                new TextWheelItem("4"),
                                new TextWheelItem("5"),
                                new TextWheelItem("6"),
                                new TextWheelItem("7"),
                                new TextWheelItem("8"),
                                new TextWheelItem("9")
                                
                        }, Convert.ToInt32(currentArray[5].ToString()), 5, "");

            
            // Makes the sign column the active one when the page opens.
            offsetEdit.SetActiveList(0);

            for (int i = 0; i < 6; i++)
            {
                offsetEdit.resetWidth(50, i);
            }

            offsetEdit.SelectionChanged += new EventHandler<LD6LCDExtendedTextWheelSelectionChangedEventArgs>(offsetEdit_OnSelectionChanged);

            // The baseline is the unsigned magnitude taken from the formatted text, e.g. 12.50 for
            // an offset of -12.5, and Enter stays disabled until the wheel differs from it.
            originalOffset = System.Convert.ToDouble(currentIndex);
            originalSign = this.currentSign;
            enterButton.IsEnabled = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefixes the title with the page index and "-E: ", so a PageIndex of 3 and a title T
            // give "3-E: T".
            title.Content = this.PageIndex + "-E: " + title.Content;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            enterButton.IsEnabled = false;
            offsetEdit.IsEnabled = false;
            // The handler is attached before the message is sent so that the device's report of
            // the new HeadOffset unlocks the page; HeadingCOSettingsUpdated removes it again.
            oem6.Control.HeadOffset.ValueChanged += this.HeadingCOSettingsUpdated;
            currentSign = offsetEdit.GetCurrentValue(0).Value.ToString();

            // Joins columns 1 to 5 into text such as "012.50"; the sign is applied separately
            // below.
            string str = offsetEdit_ToString();

            // Parsed with the invariant culture because the point inside the units column is
            // always a full stop.
            double result = Convert.ToDouble(str, CultureInfo.InvariantCulture);
            if (currentSign == "-")
            { 
                result = result * (-1);
            }

            // The value goes out with two decimals and a point separator, whatever the locale.
            string CommandString = "HEADINGOFFSET " + string.Format(CultureInfo.InvariantCulture, "{0:0.00}", result) + "";
            // For example, sign "-" with columns 0, 1, "2.", 5, 0 gives a result of -12.5 and the
            // command text "HEADINGOFFSET -12.50".
            IXMETRA.IO.Bytes CommandBytes = new IXMETRA.IO.Bytes(CommandString);
            StdMessage message = new StdMessage("Set Heading Offset", CommandBytes);
            oem6.Control.Device.SendMessage(message);
        }

        private void offsetEdit_OnSelectionChanged(object sender, LD6LCDExtendedTextWheelSelectionChangedEventArgs args)
        {
            CheckEnterButtonState();

        }

        private void CheckEnterButtonState()
        {
            // The sign is re-read from column 0 on each change, so the comparison below uses the
            // sign currently shown.
            currentSign = offsetEdit.GetCurrentValue(0).Value.ToString();
            double result = Convert.ToDouble(offsetEdit_ToString(), CultureInfo.InvariantCulture);
            // The hundreds column offers only 0 and 1, so the wheel can reach 199.99; anything
            // above 180 disables Enter and shows the error.
            bool validValue = (result <= 180.0);
            // A sign flip alone counts only for a non-zero value, since +0.00 and -0.00 are the
            // same offset; the magnitude is compared with the unsigned baseline.
            bool valueChanged = (result != originalOffset) || ((currentSign != originalSign) && (result != 0.0));
            enterButton.IsEnabled = valueChanged && validValue;

            if (validValue == false)
            {
                error.Visibility = Visibility.Visible;
            }
            else
            {
                error.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs once per Enter: it removes itself, unlocks the wheel and takes the device's new
        /// offset as the baseline, so Enter stays disabled while the wheel matches it.
        /// </summary>
        private void HeadingCOSettingsUpdated(object sender, EventArgs e)
        {
            enterButton.IsEnabled = true;
            offsetEdit.IsEnabled = true;
            oem6.Control.HeadOffset.ValueChanged -= this.HeadingCOSettingsUpdated;

            // A negative reading is split into magnitude and a "-" sign, as in the constructor.
            double val = oem6.Control.HeadOffset.Value.Value;
            if (val < 0)
            {
                currentSign = "-";
                val = val * -1;
            }

            originalOffset = val;
            originalSign = this.currentSign;

            CheckEnterButtonState();
        }

        /// <summary>
        /// Reads columns 1 to 5 as text and joins them; column 3 entries end in ".", so the result
        /// has the form ddd.dd, e.g. "180.00".
        /// </summary>
        private string offsetEdit_ToString()
        {

            string offset = offsetEdit.GetCurrentValue(1).Value.ToString();
            offset = offset + offsetEdit.GetCurrentValue(2).Value.ToString();
            offset = offset + offsetEdit.GetCurrentValue(3).Value.ToString();
            offset = offset + offsetEdit.GetCurrentValue(4).Value.ToString();
            offset = offset + offsetEdit.GetCurrentValue(5).Value.ToString();
            return offset;
        }

        /// <summary>
        /// Removes the offset handler when the window unloads, in case the device never reported
        /// back after Enter.
        /// </summary>
        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            oem6.Control.HeadOffset.ValueChanged -= this.HeadingCOSettingsUpdated;
        }
    }
}
