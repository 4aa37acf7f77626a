/*
 * Lets the user choose the PPP solution source, APEX or ULTRA, on a single-column text wheel bound
 * to the shared VeltaVel instance. The constructor maps the current PPPType to a row, and Enter
 * turns the chosen row into a PPPSOURCEB command sent to the device as a StdMessage. Enter is
 * disabled while the command is pending and is re-enabled by the PPPType ValueChanged handler,
 * which then detaches itself.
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
    /// Interaction logic for EditPPPSettingsPage.xaml
    /// </summary>
    public partial class EditPPPSettingsPage : StaticLD6LCDWindow
    {
        public Navigation nav;
        private VeltaVel oem6;
        

        public ObservableCollection<TextWheelItem> possibleChars = new ObservableCollection<TextWheelItem>();

        public EditPPPSettingsPage()
        {
            InitializeComponent();
            oem6 = VeltaVel.Instance;
            DataContainer.DataContext = oem6;
            pppSettings.initialiseSingleColumnExtendedTextWheel(1);
			int solutionSetting = 0;

            // APEX shows row 0 and ULTRA row 1, the order in which populateList1 adds them; any
            // other type shows row 0.
            if (oem6.Control.PPPType.Value == PPPSolutionType.PPPAPEX)
            {
                solutionSetting = 0;
            }
            else if (oem6.Control.PPPType.Value == PPPSolutionType.PPPULTRA)
            {
                solutionSetting = 1;
            }
            else
            {
                solutionSetting = 0;
            }

            pppSettings.loadList(populateList1(), solutionSetting, 0, "Solution");

        }
        public ObservableCollection<TextWheelItem> populateList1()
        {
            ObservableCollection<TextWheelItem> fonts = new ObservableCollection<TextWheelItem>();
            fonts.Add(new TextWheelItem(PPPSolutionType.PPPAPEX.ToString(), PPPSolutionType.PPPAPEX));
            fonts.Add(new TextWheelItem(PPPSolutionType.PPPULTRA.ToString(), PPPSolutionType.PPPULTRA));
            pppSettings.resetWidth(150,0);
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

            // The selected item's value is the PPPSolutionType passed in populateList1, so it
            // casts straight back.
            PPPSolutionType type = (PPPSolutionType)pppSettings.GetCurrentValue(0).Value;
            string pppType = string.Empty;

            // Because the subscription is made before the message is sent, a PPPType change raised
            // at any point after sending re-enables Enter.
            oem6.Control.PPPType.ValueChanged += new EventHandler(PPPSettingsUpdated);

            if (type == PPPSolutionType.PPPAPEX)
            {
                pppType = "APEX";
            }
            else if (type == PPPSolutionType.PPPULTRA)
            {
                pppType = "ULTRA";
            }


            // For example, choosing ULTRA sends the text PPPSOURCEB ULTRA.
            string strPPP = string.Format("PPPSOURCEB {0}", pppType);
            IXMETRA.IO.Bytes bytesPPP = new IXMETRA.IO.Bytes(strPPP);
            StdMessage pppMsg = new StdMessage("Set PPP Config", bytesPPP);
            oem6.Control.Device.SendMessage(pppMsg);
        }

        private void PPPSettingsUpdated(object sender, EventArgs e)
        {
            btnEnter.IsEnabled = true;

            // Detaching here makes the handler one-shot, so each press of Enter subscribes once
            // and is released by the next PPPType change.
            oem6.Control.PPPType.ValueChanged -= this.PPPSettingsUpdated;
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
