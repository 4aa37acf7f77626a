using System;
using System.Collections.ObjectModel;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using System.Windows.Controls;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// The view-model for the Serial settings page of the routing wizard
    /// </summary>
    public class RoutingStep2PageViewModel : RoutingWizardPageViewModelBase
    {
        /// <summary>
        /// These boxes are created and named in the constructor, but nothing in this class reads
        /// them.
        /// </summary>
        TextBox txt_baud = null;
        TextBox txt_data = null;
        TextBox txt_stop = null;
        TextBox txt_par = null;
        private LD6LCDExtendedTextWheel choices = null;
        private RoutingConfig routingConfig = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public RoutingStep2PageViewModel(COMSetup comSetup, RoutingConfig routingConfig, string pageIndex)
            : base(comSetup, pageIndex)
        {
            txt_baud = new TextBox();
            txt_baud.Name = "txt_baud";

            txt_data = new TextBox();
            txt_data.Name = "txt_data";

            txt_stop = new TextBox();
            txt_stop.Name = "txt_stop";

            txt_par = new TextBox();
            txt_par.Name = "txt_par";

            choices = new LD6LCDExtendedTextWheel();
            // The wheel gets four slots: baud, data bits, parity and stop bits.
            choices.initialiseExtendedTextWheel(4);
            this.routingConfig = routingConfig;
        }

        public LD6LCDExtendedTextWheel Choices
        {
            get { return choices; }
            set { choices = value; }
        }

        /// <summary>
        /// Get the display title for the wizard page
        /// </summary>
        /// <returns></returns>
        public override string PageDisplayName
        {
            get { return "Select Rate Settings"; }
        }

        /// <summary>
        /// Handle startup code
        /// </summary>
        public override void InitialiseStep()
        {
            //Indicate the actions are allowable for this step
            LocalActionEnabled = false;
            LocalVetoNext = false;
        }

        /// <summary>
        /// Load the combo-box with dataBits
        /// </summary>
        /// <returns>List of data bits values</returns>
        public ObservableCollection<TextWheelItem> populateDataBitsList()
        {
            try
            {
                return new ObservableCollection<TextWheelItem>()
                    {
                        new TextWheelItem("7", DataBits.SevenDataBits),
                        new TextWheelItem("8", DataBits.EightDataBits),
                    };
            }
            catch (Exception e)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
                EventLogger.TheEventLog.Add(report);
            }
            return null;
        }

        /// <summary>
        /// Load the combo-box with Parity values
        /// </summary>
        /// <returns>List of parity values</returns>
        public ObservableCollection<TextWheelItem> populateParityList()
        {
            try
            {
                return new ObservableCollection<TextWheelItem>()
                    {
                        new TextWheelItem("n", Parity.NoParity),
                        new TextWheelItem("o", Parity.Odd),
                        new TextWheelItem("e", Parity.Even)
                    };
            }
            catch (Exception e)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
                EventLogger.TheEventLog.Add(report);
            }
            return null;
        }

        /// <summary>
        /// Load the combo-box with stopBits values
        /// </summary>
        /// <returns>List of stop bits values</returns>
        public ObservableCollection<TextWheelItem> populateStopBitsList()
        {
            try
            {
                return new ObservableCollection<TextWheelItem>()
                    {
                        new TextWheelItem("1", StopBits.OneStopBits),
                        new TextWheelItem("2", StopBits.TwoStopBits)
                    };
            }
            catch (Exception e)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
                EventLogger.TheEventLog.Add(report);
            }
            return null;
        }
        
        /// <summary>
        /// Get the state of the controls in this step and store them in a persistent store
        /// </summary>
        public override void GetCOMSettings()
        {
            //Get the value from the choices control
            COMSetup.BaudRate = (BaudRate)choices.GetCurrentValue(0).Value;
            // Each cast depends on the item values built in the list builders and on the slot
            // order used in SetSelectedItem.
            COMSetup.DataBits = (DataBits)choices.GetCurrentValue(1).Value;
            COMSetup.Parity = (Parity)choices.GetCurrentValue(2).Value;
             COMSetup.StopBits = (StopBits)choices.GetCurrentValue(3).Value;
        }

        /// <summary>
        /// Is the state we are at valid - whatever that means for this Page
        /// </summary>
        /// <returns></returns>
        public override bool SettingsAreValid()
        {
            return true;
        }

        public override void SetSelectedItem()
        {
            LocalActionEnabled = false;

            // GetIndex gives -1 when the port is not in the port list, and every preselection
            // below is skipped in that case.
            int comIndex = TTP.TTP.TheComPorts.GetIndex(this.COMSetup.COMPort);
            string Device = COMSetup.GetDevice();
            string IOPort = COMSetup.GetIOPort();

            // get the config from routingConfig
            DataSourceDeviceConfig dataSourceConfig;
            DataSourceIOConfig ioSourceConfig = null;

            // The device is expected to be found; a null here would throw on the next access.
            dataSourceConfig = routingConfig.FindDevice(Device);

            //Added to support VerifyQC device
            if (Device == "VerifyQC")
            {
                // This device ignores the IO port name and always uses its first IO source.
                ioSourceConfig = dataSourceConfig.IoSources[0];
            }
            else
            {
                ioSourceConfig = dataSourceConfig.FindSource(IOPort);
            }

            //Clear all choices to get them ready for the new data
            choices.ClearLists();

            ObservableCollection<TextWheelItem> wheelOptions = new ObservableCollection<TextWheelItem>();

            // Every valid baud rate for the chosen device and IO source becomes a wheel item, and
            // each item's value is the boxed int that GetCOMSettings later casts back to BaudRate.
            foreach (int b in ioSourceConfig.ValidBaudRates)
            {
                wheelOptions.Add(new TextWheelItem(b.ToString(), b));
            }

            // Index 0 stays selected whenever there is only one baud option or the port is not
            // found, so the first listed rate is what gets shown.
            int initialSelectedItemIndex = 0;

            //As they will never change the baud-rate then do not show it if there are no options - this will maintain compatibility with other devices
            //Also if no comport then skip it as we will get:
            // Error 1212: ***[ERROR HDLR] Bad Baud Rate :

            if ((wheelOptions.Count > 1) && comIndex != -1)

            {
                // This is overwritten on both branches below and only acts as a placeholder.
                int baud = 9600;

                //Only verify if COM settings were not changed by user in COM Settings tab 
                //or Data source has never been changed on any tab of Wizard
                if (COMSetup.OldSetup == null || DataSourceChanged(COMSetup.OldSetup, COMSetup))
                {
                    // A new or changed data source takes its default rate, because the port's live
                    // rate belongs to the previous source.
                    baud = ioSourceConfig.DefaultBaudRate;
                }
                else
                {
                    // The source is unchanged, so the rate the port runs at now is preselected.
                    baud = (int)TTP.TTP.TheComPorts[comIndex].BaudRate;
                }

                // If no option matches the chosen rate, the first option stays selected.
                for (int wOption = 0; wOption < wheelOptions.Count; wOption++)
                {
                    if ((int)wheelOptions[wOption].Value == baud)
                    {
                        initialSelectedItemIndex = wOption;
                        break;
                    }
                }
            }

            //But we still need to reset the length of the Text wheels whether we have a choice or not (to blank)
            choices.resetWidth(130, 0);
            // The slot numbers 0 to 3 must agree with the indexes read in GetCOMSettings: baud,
            // data bits, parity, stop bits.
            choices.loadList(wheelOptions, initialSelectedItemIndex, 0, "Baud");

            initialSelectedItemIndex = 0;
            // If this list builder catches an exception it returns null, and Count would then
            // throw here.
            wheelOptions = populateDataBitsList();

            if ((wheelOptions.Count > 1) && comIndex != -1)
            {
                // Data bits, parity and stop bits always take the port's live values, unlike baud,
                // which can fall back to the source default.
                DataBits db = TTP.TTP.TheComPorts[comIndex].DataBits;
                for (int wOption = 0; wOption < wheelOptions.Count; wOption++)
                {
                    if ((DataBits)wheelOptions[wOption].Value == db)
                    {
                        initialSelectedItemIndex = wOption;
                        break;
                    }
                }
            }
            choices.resetWidth(50, 1);
            choices.loadList(wheelOptions, initialSelectedItemIndex, 1, "D");

            initialSelectedItemIndex = 0;
            wheelOptions = populateParityList();

            if ((wheelOptions.Count > 1) && comIndex != -1)
            {
                Parity db = TTP.TTP.TheComPorts[comIndex].Parity;
                for (int wOption = 0; wOption < wheelOptions.Count; wOption++)
                {
                    if ((Parity)wheelOptions[wOption].Value == db)
                    {
                        initialSelectedItemIndex = wOption;
                        break;
                    }
                }
            }

            choices.resetWidth(50, 2);
            choices.loadList(wheelOptions, initialSelectedItemIndex, 2, "P");

            initialSelectedItemIndex = 0;
            wheelOptions = populateStopBitsList();

            if ((wheelOptions.Count > 1) && comIndex != -1)
            {
                StopBits db = TTP.TTP.TheComPorts[comIndex].StopBits;
                for (int wOption = 0; wOption < wheelOptions.Count; wOption++)
                {
                    if ((StopBits)wheelOptions[wOption].Value == db)
                    {
                        initialSelectedItemIndex = wOption;
                        break;
                    }
                }
            }
            choices.resetWidth(50, 3);
            choices.loadList(wheelOptions, initialSelectedItemIndex, 3, "S");

            // The baud wheel is made active so editing starts on the first slot.
            choices.SetActiveList(0);

        }

        private bool DataSourceChanged(COMSetup origComSetup, COMSetup newComSetup)
        {
            // With heading on both sides the source counts as unchanged, whatever the model, port
            // or section.
            if (origComSetup.HasHeading && newComSetup.HasHeading)
            {
                return false;
            }

            if (origComSetup.HasSolution && newComSetup.HasSolution)
            {
                // With solution on both sides only the IO section number decides.
                return origComSetup.IOSectionNo != newComSetup.IOSectionNo;
            }

            // With neither flag on both sides, a flag on just one side counts as a change; with no
            // flags at all, a change of model or port counts.
            return origComSetup.HasHeading
                   || newComSetup.HasHeading
                   || origComSetup.HasSolution
                   || newComSetup.HasSolution
                   || origComSetup.DeviceModel != newComSetup.DeviceModel
                   || origComSetup.DevicePort != newComSetup.DevicePort;
        }
    }
}
