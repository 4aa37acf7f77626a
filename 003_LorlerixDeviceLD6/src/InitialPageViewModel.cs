/*
 * Backs the wizard's first page, where the user picks one of fourteen serial ports on a text
 * wheel. The constructor builds the COM1 to COM14 list and preselects the entry for the port
 * already held in the shared COMSetup. The chosen item's value is written back to that same
 * COMSetup when the wizard calls GetCOMSettings or when the wheel's selection changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.LD6
{
    public class InitialPageViewModel : RoutingWizardPageViewModelBase
    {
        #region Data
        LD6LCDTextWheel wheel;
        private LD6LCDTextWheel comPort = new LD6LCDTextWheel();
        #endregion // Data

        #region Constructor

        public InitialPageViewModel(COMSetup comSetup, string pageIndex)
            : base(comSetup, pageIndex)
        {
            ObservableCollection<TextWheelItem> lst = populateList();
            // The list runs COM1 to COM14 in order, so a port whose numeric value is 3 selects
            // position 2, the third item.
            int index = (int)comSetup.COMPort - 1;
            ComPort.loadList(lst, index);
            RTCMSwitchState.loadSettings();
        }

        #endregion // Constructor
        #region Combobox

        public LD6LCDTextWheel ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }
        #endregion // Combobox

        #region PageDisplayName

        public override string PageDisplayName
        {
            get { return "Select COM Port"; }
        }
        #endregion // PageDisplayName
        #region Initialise Step

        /// <summary>
        /// Clearing both flags lets the wizard's NextEnabled and PrevEnabled depend only on
        /// DataReadyToSend and page position.
        /// </summary>
        public override void InitialiseStep()
        {
            LocalActionEnabled = false;
            LocalVetoNext = false;
        }

        #endregion // Initialise Step

        #region ListGeneration
        /// <summary>
        /// Builds a fresh list on each call; on an exception it logs the event and returns null
        /// instead of a list.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList()
        {
            try
            {
                return new ObservableCollection<TextWheelItem>() 
			    {
                    new TextWheelItem("COM1", COMPorts.COM1),
                    new TextWheelItem("COM2", COMPorts.COM2),
				    new TextWheelItem("COM3", COMPorts.COM3),
				    new TextWheelItem("COM4", COMPorts.COM4),
				    new TextWheelItem("COM5", COMPorts.COM5),
				    new TextWheelItem("COM6", COMPorts.COM6),
				    new TextWheelItem("COM7", COMPorts.COM7),
				    new TextWheelItem("COM8", COMPorts.COM8),
				    new TextWheelItem("COM9", COMPorts.COM9),
				    new TextWheelItem("COM10", COMPorts.COM10),
				    new TextWheelItem("COM11", COMPorts.COM11),
                    new TextWheelItem("COM12", COMPorts.COM12),
                    new TextWheelItem("COM13", COMPorts.COM13),
                    new TextWheelItem("COM14", COMPorts.COM14),
			    };

            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.ToString(), EventType.EXCEPTION);
            }
            return null;
        }
        #endregion // ListGeneration

        #region Save/ Set Settings
        /// <summary>
        /// Called by the wizard before leaving this page and on every read of IsOnLastPage; the
        /// selected item's Value is cast back to a COMPorts value, so a selection must exist at
        /// that point.
        /// </summary>
        public override void GetCOMSettings()
        {
            this.COMSetup.COMPort = (COMPorts)ComPort.SelectedItem.Value;
        }

        /// <summary>
        /// Always true, so MoveToNextPage never stops on this page.
        /// </summary>
        public override bool SettingsAreValid()
        {
            return true;
        }
        public override void SetSelectedItem()
        {
        }
        #endregion // Save / Set Settings

        #region Selection Changed
        /// <summary>
        /// Writes the newly selected port into the shared COMSetup as soon as the wheel changes,
        /// and skips the update while the sender has no selection.
        /// </summary>
        private void comport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            wheel = (LD6LCDTextWheel)sender;
            if ((wheel != null) && (wheel.SelectedItem != null))
            {
                this.COMSetup.COMPort = (COMPorts)ComPort.SelectedItem.Value;
            }
        }
        #endregion // Comport Combobox Changed
    }
}
