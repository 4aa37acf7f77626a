/*
 * Edits two NMEA output settings of the shared VeltaVel instance, precision and PPP DQI, on a
 * two-column text wheel. The constructor turns the current values into wheel rows and loads both
 * option lists, and Enter parses the chosen options back to numbers and assigns them to the
 * control properties. Enter stays disabled after a press until either property raises
 * ValueChanged. That handler re-enables it and detaches from both properties, and Unloaded
 * detaches as well, so no handler stays on the long-lived instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Device;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Utils;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for EditNMEAConfigSettings.xaml
    /// </summary>
    public partial class EditNMEAConfigSettingsPage : StaticLD6LCDWindow
    {
        public Navigation nav;
        private VeltaVel oem6;


        public ObservableCollection<TextWheelItem> possibleChars = new ObservableCollection<TextWheelItem>();

        public EditNMEAConfigSettingsPage()
        {
            InitializeComponent();
            oem6 = VeltaVel.Instance;
            DataContainer.DataContext = oem6;
            nmeaConfigSettings.initialiseExtendedTextWheel(2);

			int precisionSetting = 0;
            int DQISetting = 0;

            // Precision values 5 to 8 map to rows 0 to 3 in the order populateList1 adds them, so
            // 7 selects row 2; any other value falls back to row 0.
            if (oem6.Control.Precision.Value == 5)
            {
                precisionSetting = 0;
            }
            else if (oem6.Control.Precision.Value == 6)
            {
                precisionSetting = 1;
            }
            else if (oem6.Control.Precision.Value == 7)
            {
                precisionSetting = 2;
            }
            else if (oem6.Control.Precision.Value == 8)
            {
                precisionSetting = 3;
            }
            else
            {
                precisionSetting = 0;
            }
            // DQI 2 selects row 0 and 5 selects row 1, matching populateList2; any other value
            // shows row 0.
            if (oem6.Control.DQI.Value == 2)
            {
                DQISetting = 0;
            }
            else if (oem6.Control.DQI.Value == 5)
            {
                DQISetting = 1;
            }
            else
            {
                DQISetting = 0;
            }
           
            // Column 0 holds precision and column 1 holds DQI; each populate method sets the width
            // of that same column.
            nmeaConfigSettings.loadList(populateList1(), precisionSetting , 0, "Precision");
            nmeaConfigSettings.loadList(populateList2(), DQISetting, 1, "PPP DQI");

        }
        public ObservableCollection<TextWheelItem> populateList1()
        {
            ObservableCollection<TextWheelItem> fonts = new ObservableCollection<TextWheelItem>();
            fonts.Add(new TextWheelItem(NMEAPrecision.P5.ToString(), NMEAPrecision.P5));
            fonts.Add(new TextWheelItem(NMEAPrecision.P6.ToString(), NMEAPrecision.P6));
            fonts.Add(new TextWheelItem(NMEAPrecision.P7.ToString(), NMEAPrecision.P7));
            fonts.Add(new TextWheelItem(NMEAPrecision.P8.ToString(), NMEAPrecision.P8));
            nmeaConfigSettings.resetWidth(150,0);
            return fonts;
        }
        public ObservableCollection<TextWheelItem> populateList2()
        {
            ObservableCollection<TextWheelItem> fonts = new ObservableCollection<TextWheelItem>();
            fonts.Add(new TextWheelItem(NMEAPPPDQI.Q2.ToString(), NMEAPPPDQI.Q2));
            fonts.Add(new TextWheelItem(NMEAPPPDQI.Q5.ToString(), NMEAPPPDQI.Q5));
            nmeaConfigSettings.resetWidth(150, 1);
            return fonts;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title.Content = PageIndex + "-E: " + title.Content;
        }



        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {

            btnEnter.IsEnabled = false;
            // Handlers are attached before the values are assigned, so a ValueChanged raised
            // during the assignment is already caught and re-enables Enter.
            oem6.Control.DQI.ValueChanged += new EventHandler(NMEAConfigSettingsUpdated);
            oem6.Control.Precision.ValueChanged += new EventHandler(NMEAConfigSettingsUpdated);

            // Drops the first character of the selected value's text and parses the rest, so a
            // value whose text is P7 gives precision 7 and Q5 gives DQI 5.
            oem6.Control.Precision.Value = int.Parse(nmeaConfigSettings.GetCurrentValue(0).Value.ToString().Substring(1));
            oem6.Control.DQI.Value = uint.Parse(nmeaConfigSettings.GetCurrentValue(1).Value.ToString().Substring(1));
        
        }

        private void NMEAConfigSettingsUpdated(object sender, EventArgs e)
        {
            btnEnter.IsEnabled = true;
            // A change to either property is enough to re-enable Enter, so both subscriptions are
            // removed here to stop a second change from running this again.
            oem6.Control.DQI.ValueChanged -= this.NMEAConfigSettingsUpdated;
            oem6.Control.Precision.ValueChanged -= this.NMEAConfigSettingsUpdated;
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            oem6.Control.DQI.ValueChanged -= this.NMEAConfigSettingsUpdated;
            oem6.Control.Precision.ValueChanged -= this.NMEAConfigSettingsUpdated;
        }
    }
}
