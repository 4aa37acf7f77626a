/*
 * Lets the user choose which NMEA sentence types the "nmeaB" subscriber of the VeltaVel NMEA
 * filter carries, shown as checkbox items on a text wheel. Page_Loaded finds that subscriber,
 * listens for its typesChanged event and builds the wheel from its current types. The click
 * handlers then keep selectedNMEAbStrings and each item's IsSelectedItem flag in step, and refresh
 * a warning whenever GGA and GLL are both picked. Enter sends the checked items through
 * UpdateSubscription and rebuilds the wheel, and every handler relies on the fields Page_Loaded
 * sets.
 */
namespace Lorlerix.DeviceAddIn.RalvoZo.ConfigPages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Lorlerix.API.GNSSDevice;
    using Lorlerix.API.Logging;
    using Lorlerix.API.NMEAFilter;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.DeviceAddin.RalvoZo;

    public partial class EditNMEAbMessagesPage : StaticLD6LCDWindow
    {
        /// <summary>
        /// The two sentence names whose joint selection raises the warning in updateWarning; the
        /// match there is case-sensitive.
        /// </summary>
        private const string GGA = "GGA";
        private const string GLL = "GLL";

        /// <summary>
        /// Assigned in Page_Loaded from VeltaVel.Instance and null until then, so the other members
        /// that read it depend on the page having loaded.
        /// </summary>
        VeltaVel oem6;
        ISubscriber nmeabSub;

        public EditNMEAbMessagesPage()
        {
            this.InitializeComponent();
        }

        #region Array of string values to build out text wheel

        /// <summary>
        /// Each entry must be the exact name of an NMEAType member, because buildList and
        /// GetUserSettings pass it to Enum.Parse, which throws for an undefined name; buildList may
        /// replace this array with a copy that also holds HDT.
        /// </summary>
        string[] allowedMessages =
        {
            "GGA", "GLL", "VTG", "ZDA", "GST", "GSA", "GSV", "GRS", "RMC"
        };

        #endregion Array of string values to build out text wheel

        #region Load Page

        /// <summary>
        /// Any exception from the subscriber lookup, the event hookup or the first build is logged
        /// as an error instead of escaping, and the fields stay as far as they were set.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                oem6 = VeltaVel.Instance;
                nmeabSub = oem6.NmeaFilter.Subscribers.Find(x => x.name == "nmeaB");
                nmeabSub.typesChanged += Port_CurrentChanged;
                updateUI(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (nmeabSub != null)
            {
                nmeabSub.typesChanged -= Port_CurrentChanged;
            }
        }

        #endregion Load Page

        #region Build List

        /// <summary>
        /// Names of the checked items, refilled by buildList and edited by the click handlers;
        /// updateWarning reads only this list, not the item flags.
        /// </summary>
        List<string> selectedNMEAbStrings = new List<string>();

        /// <summary>
        /// Each allowed name becomes a checkbox item that is marked selected when the subscriber's
        /// types already hold the parsed NMEAType, and every selected name is also added to
        /// selectedNMEAbStrings.
        /// </summary>
        public ObservableCollection<TextWheelItem> buildList()
        {
            ObservableCollection<TextWheelItem> oc = new ObservableCollection<TextWheelItem>();

            selectedNMEAbStrings.Clear();
            // HDT is appended only once, because the Contains check stops later rebuilds from
            // adding it again; for example, the nine names become ten on the first build on a
            // heading card and stay ten.
            if (oem6.IsHeadingCard && !allowedMessages.Contains("HDT"))
            {
                var newStrings = allowedMessages.ToList();
                newStrings.Add("HDT");
                allowedMessages = newStrings.ToArray();
            }
            foreach (var messageString in allowedMessages)
            {
                var textItem = new TextWheelItem(messageString);
                textItem.ShowCheckboxIcon = true;
                textItem.IsSelectedItem = nmeabSub.types.Contains((NMEAType)Enum.Parse(typeof(NMEAType), messageString));
                oc.Add(textItem);

                // If this item is selected then add it to the selected list
                if (textItem.IsSelectedItem)
                {
                    selectedNMEAbStrings.Add(messageString);
                }
            }
            return oc;
        }

        #endregion Build List

        #region Update UI

        /// <summary>
        /// Refreshes the warning after loading because buildList has just refilled the selected
        /// list.
        /// </summary>
        private void updateUI(object sender, EventArgs args)
        {
            nmeabMessages.loadList(buildList());
            updateWarning();
        }

        #endregion Update UI

        #region Actions

        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            TextWheelItem currentItem = nmeabMessages.SelectedItem;
            string itemString = currentItem.Name;
            // The case-insensitive check keeps a name from being listed twice when Enable is
            // pressed again on the same item.
            bool contains = selectedNMEAbStrings.Contains(itemString, StringComparer.OrdinalIgnoreCase);

            if (!contains)
            {
                selectedNMEAbStrings.Add(itemString);
            }
            currentItem.IsSelectedItem = true;
            updateWarning();
        }

        private void EnableAll_Click(object sender, RoutedEventArgs e)
        {
            // Clearing before adding every name leaves the list holding exactly the wheel's names,
            // with no duplicates.
            selectedNMEAbStrings.Clear();

            for (int i = 0; i < nmeabMessages.ItemList.Count; i++)
            {
                selectedNMEAbStrings.Add(nmeabMessages.ItemList[i].Name);
                TextWheelItem item = nmeabMessages.ItemList[i];
                item.IsSelectedItem = true;
            }
            updateWarning();
        }

        private void Disable_Click(object sender, RoutedEventArgs e)
        {
            TextWheelItem currentItem = nmeabMessages.SelectedItem; //Get current message item
            string itemString = currentItem.Name;
            for (int i = 0; i < selectedNMEAbStrings.Count; i++) //If the current message exists in the list
            {
                if (string.Compare(selectedNMEAbStrings[i], itemString, true) == 0)
                {
                    selectedNMEAbStrings.Remove(itemString);
                }
            }
            currentItem.IsSelectedItem = false;
            updateWarning();
        }

        private void DisableAll_Click(object sender, RoutedEventArgs e)
        {
            selectedNMEAbStrings.Clear();
            for (int i = 0; i < nmeabMessages.ItemList.Count; i++)
            {
                TextWheelItem item = nmeabMessages.ItemList[i];
                item.IsSelectedItem = false;
            }
            updateWarning();
        }

        /// <summary>
        /// For example, {GGA, VTG} hides the warning and {GGA, GLL, RMC} shows it.
        /// </summary>
        private void updateWarning()
        {
            if (selectedNMEAbStrings.Contains(GLL) && selectedNMEAbStrings.Contains(GGA))
            {
                warningLine1.Content = "Multiple Position Strings";
                warningLine2.Content = "Currently Selected";
                DisplayWarning = true;
            }
            else
            {
                DisplayWarning = false;
            }
        }

        #endregion Actions

        #region Page Check Functions

        /// <summary>
        /// Configs that appear only in newPortSetting are never examined, and a true result also
        /// needs the precision check to pass.
        /// </summary>
        private bool ConfigsAreTheSame(IPortConfig originalPortSettings, IPortConfig newPortSetting)
        {
            // check if any port setting has changed except precision
            foreach (var currentSetting in originalPortSettings.Configs)
            {
                // check if still supported
                IMessageSupportConfig matchingNewSetting = newPortSetting.Find(currentSetting.Name);
                if (matchingNewSetting == null)
                {
                    return false;
                }

                // check if supported still the same
                if (matchingNewSetting.IsSupported != currentSetting.IsSupported)
                {
                    return false;
                }
                // check if enabled changed
                if (matchingNewSetting.IsEnabled != currentSetting.IsEnabled)
                {
                    return false;
                }
            }

            //Check precision
            return (GetNewPrecisionRequirement() == oem6.Control.Precision.Value);
        }

        #endregion Page Check Functions

        #region Config Update Functions

        // gets the new configuration for the current port
        private Subscriber GetUserSettings()
        {
            // Starts from a Subscriber built from the current one, then parses each checked wheel
            // item to an NMEAType and adds it to types in wheel order.
            Subscriber sub = new Subscriber(nmeabSub);
            foreach (var item in nmeabMessages.ItemList)
            {
                if (FindTextWheelItem(item.Name).IsSelectedItem)
                {
                    sub.types.Add((NMEAType)Enum.Parse(typeof(NMEAType), item.Name));
                }
            }
            return sub;
        }

        private int GetNewPrecisionRequirement()
        {
            return oem6.Control.Precision.Value;
        }

        private TextWheelItem FindTextWheelItem(string itemName)
        {
            foreach (var textItem in nmeabMessages.ItemList)
            {
                if (textItem.Name == itemName)
                {
                    return textItem;
                }
            }
            return null;
        }

        #endregion Config Update Functions

        #region Dialog Windown Share Variables

        /// <summary>
        /// False sets Hidden rather than Collapsed, so the warning keeps its space in the layout
        /// and the rest of the page does not shift.
        /// </summary>
        private bool DisplayWarning
        {
            get
            {
                return (warningMessage.Visibility == Visibility.Visible);
            }
            set
            {
                warningMessage.Visibility = (value ? Visibility.Visible : Visibility.Hidden);
            }
        }

        #endregion Dialog Windown Share Variables

        #region Window Controls

        /// <summary>
        /// After the update, the closing call to Port_CurrentChanged enables Enter again and
        /// rebuilds the wheel from the subscriber's types.
        /// </summary>
        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            Subscriber sub = GetUserSettings();
            nmeabSub.UpdateSubscription(sub);
            btnEnter.IsEnabled = false;

            int precision = GetNewPrecisionRequirement();
            if (precision != oem6.Control.Precision.Value)
            {
                // The handler is attached before the value is set, so that its one run can enable
                // Enter again once the new precision is reported.
                oem6.Control.Precision.ValueChanged += Precision_ValueChanged;
                oem6.Control.Precision.Value = precision;
            }
            Port_CurrentChanged(this, null);
        }

        private void Precision_ValueChanged(object sender, EventArgs e)
        {
            btnEnter.IsEnabled = true;
            // Detaches itself, so it reacts to only one change for each Enter press.
            oem6.Control.Precision.ValueChanged -= Precision_ValueChanged;
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            oem6.Control.Precision.ValueChanged -= Precision_ValueChanged;
        }

        /// <summary>
        /// Runs on typesChanged and after Enter; in both cases any checks not yet sent are replaced
        /// by the subscriber's current types.
        /// </summary>
        private void Port_CurrentChanged(object sender, EventArgs e)
        {
            btnEnter.IsEnabled = true;
            updateUI(this, EventArgs.Empty);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent, so checks made since the last Enter are dropped.
            Window.GetWindow(this).Close();
        }

        #endregion Window Controls
    }
}
