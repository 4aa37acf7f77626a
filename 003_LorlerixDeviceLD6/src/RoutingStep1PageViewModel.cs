using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// The view-model for the line standard settings page of the routing wizard
    /// </summary>
    public class RoutingStep1PageViewModel : RoutingWizardPageViewModelBase
    {
        private LD6LCDTextWheel lineStandard = new LD6LCDTextWheel();

        /// <summary>
        /// Constructor
        /// </summary>
        public RoutingStep1PageViewModel(COMSetup comSetup, string pageIndex)
            : base(comSetup, pageIndex)
        {
        }

        /// <summary>
        /// Get the value of the textwheel control.
        /// </summary>
        public LD6LCDTextWheel LineStandard
        {
            get { return lineStandard; }
            set { lineStandard = value; }
        }

        /// <summary>
        /// Gets the title of the page
        /// </summary>
        public override string PageDisplayName
        {
            get { return "Select Line Standard"; }
        }

        /// <summary>
        /// Carry out any page initialisation
        /// </summary>
        public override void InitialiseStep()
        {
            //Indicate the actions are allowable for this step
            LocalActionEnabled = false;
            LocalVetoNext = false;
        }

        /// <summary>
        /// Load the combo-box with COMPort State Names
        /// </summary>
        /// <returns>List of COM port State values</returns>
        public ObservableCollection<TextWheelItem> populateList()
        {
            ObservableCollection<TextWheelItem> names;

            try
            {
                names = new ObservableCollection<TextWheelItem>();
                names.Add(new TextWheelItem("RS232", COMPortState.RS232));
                names.Add(new TextWheelItem("RS422", COMPortState.RS422));
                names.Add(new TextWheelItem("TRISTATE", COMPortState.TRISTATE));

                // This widens the wheel to fit the longest label, which is TRISTATE.
                LineStandard.resetWidth(175);

                return names;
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
            //Get the currently selected line standard from the textWheel Line Standard.
            COMSetup.ComState = (COMPortState)LineStandard.SelectedItem.Value;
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
            ObservableCollection<TextWheelItem> names = new ObservableCollection<TextWheelItem>();
            // The empty collection created above is discarded at once. If populateList returns
            // null, the Count check below throws.
            names = populateList();

            int initialSelectedItemIndex = 0;

            //Get the current value in the COM port
            int comIndex = TTP.TTP.TheComPorts.GetIndex(this.COMSetup.COMPort);
            // With one option or an unknown port, the first item, RS232, is selected.
            if (names.Count > 1 && comIndex != -1)
            {
                COMPortState state = TTP.TTP.TheComPorts[comIndex].ComPortState;
                // NONE is skipped, so the first item stays selected.
                if (state != COMPortState.NONE)
                //Ignore unknowns - these come about from some unsupported card types
                {
                    // This matches by label text without regard to case, so each label must spell
                    // its enum member's name.
                    while (initialSelectedItemIndex < names.Count && string.Compare(names[initialSelectedItemIndex].Name, state.ToString(), true) != 0)
                        initialSelectedItemIndex++;

                    // A state with no matching label falls back to the first item rather than an
                    // index past the end.
                    if (initialSelectedItemIndex == names.Count)
                        initialSelectedItemIndex = 0;
                }
            }

            LineStandard.loadList(names, initialSelectedItemIndex);
        }
    }
}
