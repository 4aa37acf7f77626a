/*
 * Lets the user switch the HF, UHF and IALA correction inputs on or off in the shared Algorithms
 * instance. The IALA input is shown as "MF". The constructor builds a text wheel with one checkbox
 * item for each of these modules the host reports as present, and records which were found in the
 * hasHF, hasUHF and hasIALA flags. A button change reaches Algorithms only after the user confirms
 * a restart warning dialog. SetButtonStates then brings the checkmarks, the toggle caption and the
 * Enable All and Disable All buttons back in line. Every confirmed change is applied at once, so
 * nothing is left pending when the page closes.
 */
using System;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.HostViews;
using System.Collections.ObjectModel;
using Lorlerix.API;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Algorithms;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.Algorithms
{
    public partial class EditCorrectionInputPage : StaticLD6LCDWindow
    {
        private const string cHF = "HF";
        private const string cUHF = "UHF";
        /// <summary>
        /// Both switch statements match wheel item names against these labels, so the IALA item is
        /// found by the text "MF"; changing a label here changes which branch matches.
        /// </summary>
        private const string cIALA = "MF";
        /// <summary>
        /// Captions for btnEnable name the action a press would take, so an input that is currently
        /// on shows "Disable".
        /// </summary>
        private const string cEnable = "Enable";
        private const string cDisable = "Disable";
        public Navigation nav;
        private Algorithms algorithms;
        /// <summary>
        /// populateList sets these only for modules the host reported, and the bulk buttons use
        /// them, not the wheel items, to decide which inputs to change.
        /// </summary>
        private bool hasHF;
        private bool hasUHF;
        private bool hasIALA;

        public EditCorrectionInputPage()
        {
            InitializeComponent();
            algorithms = Algorithms.Instance;
            // Create a data context
            DataContainer.DataContext = algorithms;
            // Populate list
            ObservableCollection<TextWheelItem> list = populateList();
            // The wheel lists modules in HF, UHF, IALA order, so item 0 is the first present
            // module, and the caption below is taken from that same item.
            input.loadList(list, 0);
            // Set enable button
            if (list != null && list.Count > 0)
            {
                // Example: with only UHF and IALA present, list[0] is "UHF", so the caption reads
                // "Disable" when HasUHF is true and "Enable" otherwise.
                switch (list[0].Name.ToString())
                {
                    case cHF:
                        btnEnable.Content = algorithms.HasHF ? cDisable : cEnable;
                        break;
                    case cUHF:
                        btnEnable.Content = algorithms.HasUHF ? cDisable : cEnable;
                        break;
                    case cIALA:
                        btnEnable.Content = algorithms.HasIALA ? cDisable : cEnable;
                        break;
                }
            }
        }

        public ObservableCollection<TextWheelItem> populateList()
        {
            try
            {
                ObservableCollection<TextWheelItem> list = new ObservableCollection<TextWheelItem>();
                TextWheelItem item;
                // A module counts as present when the host returns a module control for its device
                // type name; a null result adds no item, so the wheel can end up empty.
                if (((DeviceAddInView)AddInUI.Instance).Host.GetModuleControl(DeviceType.HF.ToString()) != null)
                {
                    item = new TextWheelItem(cHF);
                    // The checkbox starts from the enable state currently held by Algorithms.
                    item.IsSelectedItem = algorithms.HasHF;
                    item.ShowCheckboxIcon = true;
                    list.Add(item);
                    hasHF = true;
                }
                if (((DeviceAddInView)AddInUI.Instance).Host.GetModuleControl(DeviceType.UHF.ToString()) != null)
                {
                    item = new TextWheelItem(cUHF);
                    item.IsSelectedItem = algorithms.HasUHF;
                    item.ShowCheckboxIcon = true;
                    list.Add(item);
                    hasUHF = true;
                }
                if (((DeviceAddInView)AddInUI.Instance).Host.GetModuleControl(DeviceType.IALA.ToString()) != null)
                {
                    item = new TextWheelItem(cIALA);
                    item.IsSelectedItem = algorithms.HasIALA;
                    item.ShowCheckboxIcon = true;
                    list.Add(item);
                    hasIALA = true;
                }
                return list;
            }
            catch (Exception eg)
            {
                // Any failure while querying the host is logged as a critical event, and the
                // method then returns null instead of a partial list.
                EventReport ev = new EventReport("Caught Exception", EventType.Critical, "Algorithms", eg.ToString());
                EventLogger.TheEventLog.Add(ev);
            }
            return null;
        }

        /// <summary>
        /// The Enable All button is available unless every item is on, and Disable All only while
        /// at least one is on. With an empty wheel, allSelected stays true and anySelected false, so
        /// both are disabled.
        /// </summary>
        private void SetButtonStates()
        {
            bool anySelected = false;
            bool allSelected = true;
            bool b;
            foreach (TextWheelItem item in input.ItemList)
            {
                b = item.IsSelectedItem;
                anySelected |= b;
                allSelected &= b;
                // The same pass refreshes the toggle caption from the selected item, so callers
                // need no separate caption update. Example: HF on and UHF off gives anySelected
                // true and allSelected false, which enables both bulk buttons.
                if (item == input.SelectedItem)
                {
                    btnEnable.Content = b ? cDisable : cEnable;
                }
            }
            btnEnableAll.IsEnabled = !allSelected;
            btnDisableAll.IsEnabled = anySelected;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Example: with PageIndex 3 and a title of "Correction Input", the label becomes "3-E:
            // Correction Input".
            title.Content = PageIndex.ToString() + "-E: " + title.Content;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the hosting window; changes confirmed earlier stay applied.
            Window.GetWindow(this).Close();
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dp = new DialogPage("This change requires a restart of the algorithm engine and may lead to a loss of position data.");
            dp.ShowDialog();
            // Any result other than true, declined or dismissed, leaves both Algorithms and the
            // wheel untouched.
            if (dp.DialogResult == true)
            {
                TextWheelItem item = input.SelectedItem;
                bool b = false;
                // Each case flips the state read from Algorithms, not the checkbox, and passes
                // true as the first argument. The bulk buttons instead pass false and call
                // ReloadIniFile once afterwards. A name that matches no case changes nothing.
                switch (item.Name.ToString())
                {
                    case cHF:
                        b = algorithms.HasHF;
                        algorithms.SetHFEnableState(true, !b);
                        item.IsSelectedItem = !b;
                        break;
                    case cUHF:
                        b = algorithms.HasUHF;
                        algorithms.SetUHFEnableState(true, !b);
                        item.IsSelectedItem = !b;
                        break;
                    case cIALA:
                        b = algorithms.HasIALA;
                        algorithms.SetIALAEnableState(true, !b);
                        item.IsSelectedItem = !b;
                        break;
                }
                SetButtonStates();
            }           
        }

        private void btnEnableAll_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dp = new DialogPage("This change requires a restart of the algorithm engine and may lead to a loss of position data.");
            dp.ShowDialog();
            if (dp.DialogResult != true)
            {
                return;
            }
            // Only modules found when the list was built are changed, and all setters run before
            // the single ReloadIniFile call.
            if (hasHF)
            {
                algorithms.SetHFEnableState(false, true);
            }
            if (hasUHF)
            {
                algorithms.SetUHFEnableState(false, true);
            }
            if (hasIALA)
            {
                algorithms.SetIALAEnableState(false, true);
            }
            algorithms.ReloadIniFile();
            // The wheel holds exactly the present modules, so marking every item on matches the
            // flags used above.
            for (int i = 0; i < input.ItemList.Count; i++)
            {
                input.ItemList[i].IsSelectedItem = true;
            }
            SetButtonStates();
        }

        private void btnDisableAll_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dp = new DialogPage("This change requires a restart of the algorithm engine and may lead to a loss of position data.");
            dp.ShowDialog();
            if (dp.DialogResult != true)
            {
                return;
            }
            // Mirrors Enable All: the same present modules are switched off before one reload, and
            // then every wheel item is cleared.
            if (hasHF)
            {
                algorithms.SetHFEnableState(false, false);
            }
            if (hasUHF)
            {
                algorithms.SetUHFEnableState(false, false);
            }
            if (hasIALA)
            {
                algorithms.SetIALAEnableState(false, false);
            }
            algorithms.ReloadIniFile();
            for (int i = 0; i < input.ItemList.Count; i++)
            {
                input.ItemList[i].IsSelectedItem = false;
            }
            SetButtonStates();
        }

        private void input_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LD6LCDTextWheel wheel = (LD6LCDTextWheel)sender;
            input_SelectionChanged(wheel);
        }

        private void input_SelectionChanged(LD6LCDTextWheel wheel)
        {
            bool enabled = false;
            // The state is read from Algorithms each time the selection moves, so the checkmark
            // and caption follow the real state even if it changed elsewhere. A name matching no
            // case gives false and the caption "Enable".
            switch (wheel.SelectedItem.Name.ToString())
            {
                case cHF:
                    enabled = algorithms.HasHF;
                    break;
                case cUHF:
                    enabled = algorithms.HasUHF;
                    break;
                case cIALA:
                    enabled = algorithms.HasIALA;
                    break;
            }
            wheel.SelectedItem.IsSelectedItem = enabled;
            btnEnable.Content = enabled ? cDisable : cEnable;
        }
    }
}
