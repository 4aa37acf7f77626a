/*
 * Lets the user enable or disable SBAS on a single-column text wheel bound to the shared VeltaVel
 * instance. The constructor selects Enable or Disable from the instance's SBASState text. Enter
 * works out a True or False status and sends an SBASCONTROLB command to the device. Enter stays
 * disabled until SBASMode raises ValueChanged, whose handler re-enables it and detaches itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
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
    /// Interaction logic for EditSBASSettings.xaml
    /// </summary>
    public partial class EditSBASSettingsPage : StaticLD6LCDWindow
    {
        public Navigation nav;
        private VeltaVel oem6;

        public ObservableCollection<TextWheelItem> possibleChars = new ObservableCollection<TextWheelItem>();

        public EditSBASSettingsPage()
        {
            InitializeComponent();
            oem6 = VeltaVel.Instance;
            DataContainer.DataContext = oem6;
            sbasSettings.initialiseSingleColumnExtendedTextWheel(1);

			string checkSBASstatus = "";
            checkSBASstatus = oem6.SBASState;

			// Only the exact text Enable selects row 0; anything else, including an empty or null
			// state, selects Disable in row 1.
			sbasSettings.loadList(populateList1(), checkSBASstatus == "Enable" ? 0 : 1, 0, "Status");

        }
        public ObservableCollection<TextWheelItem> populateList1()
        {
            ObservableCollection<TextWheelItem> fonts = new ObservableCollection<TextWheelItem>();
            fonts.Add(new TextWheelItem(SBASStatus.Enable.ToString(), SBASStatus.Enable));
            fonts.Add(new TextWheelItem(SBASStatus.Disable.ToString(), SBASStatus.Disable));
            sbasSettings.resetWidth(150,0);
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

            // Starts from the current SBASMode text, which is sent unchanged when the selection
            // does not flip the state read from SBASEnabled.
            string status = oem6.Control.SBASMode.Value;
            string oldStatus = oem6.SBASEnabled;
			string sbasMode = "";

            sbasMode=sbasSettings.GetCurrentValue(0).Value.ToString();

            oem6.Control.SBASMode.ValueChanged += new EventHandler(SBASModeSettingsUpdated);

            // SBASEnabled must not be null because Contains is called on it. For example,
            // SBASEnabled Enable with Disable chosen sets status False, and SBASEnabled Disable
            // with Enable chosen sets True.
            if (oldStatus.Contains("Enable"))
            {
                if (sbasMode.Contains("Disable"))
                {
                    status = "False";
                }
            }
            else
            {
                if (sbasMode.Contains("Enable"))
                {
                    status = "True";
                }
            }

            // Only the exact text True sends ENABLE; False, or any other SBASMode text left
            // unchanged above, sends DISABLE.
            string strSBAS = string.Format("{0} {1}", "SBASCONTROLB", status == "True" ? "ENABLE" : "DISABLE");
            IXMETRA.IO.Bytes strBytes = new IXMETRA.IO.Bytes(strSBAS);
            StdMessage SBASMsg = new StdMessage("Set SBAS", strBytes);
            oem6.Control.Device.SendMessage(SBASMsg);
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void SBASModeSettingsUpdated(object sender, EventArgs e)
        {
            btnEnter.IsEnabled = true;
            oem6.Control.SBASMode.ValueChanged -= this.SBASModeSettingsUpdated;
        }
    }
}
