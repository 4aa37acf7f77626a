/*
 * Lets the user choose which NMEA sentence types the subscriber named "nmeaA" on the receiver's
 * NMEA filter should output, and commits that choice. On load the page finds that subscriber,
 * listens for its type changes and fills a checkbox wheel from the allowed list, ticking the types
 * the subscriber already carries. selectedNMEAaStrings mirrors the ticked names so the warning
 * check can run without walking the wheel. The enable and disable buttons change both the wheel
 * items and that list. Enter builds a subscriber from the ticked wheel items and passes it to
 * UpdateSubscription, and any later type change rebuilds the wheel and re-enables Enter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.NMEAFilter;
using Lorlerix.Device.Generic.UI;
using Lorlerix.DeviceAddin.RalvoZo;

namespace Lorlerix.DeviceAddIn.RalvoZo.ConfigPages
{
    /// <summary>
    /// Interaction logic for EditNMEAaMessagesPage.xaml
    /// </summary>
    public partial class EditNMEAaMessagesPage : StaticLD6LCDWindow
    {
        private VeltaVel oem6;
        private ISubscriber nmeaaSub;
        /// <summary>
        /// These names must match NMEAType member names exactly, because buildList and
        /// GetUserSettings turn them into enum values with Enum.Parse, and a name with no matching
        /// member throws there.
        /// </summary>
        private string[] allowedMessages = { GGA, GLL, "VTG", "ZDA", "GST", "GSA", "GSV", "GRS", "RMC" };
        /// <summary>
        /// Holds the names currently ticked, kept in step with the wheel items; updateWarning reads
        /// it to spot GGA and GLL selected together.
        /// </summary>
        private List<string> selectedNMEAaStrings = new List<string>();
        private const string GGA = "GGA";
        private const string GLL = "GLL";


        public EditNMEAaMessagesPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                oem6 = VeltaVel.Instance;
                // If the lookup or the handler hookup fails, the catch below logs the exception
                // and the wheel is left unfilled.
                nmeaaSub = oem6.NmeaFilter.Subscribers.Find(x => x.name == "nmeaA");
                // The handler is removed again in Page_Unloaded, which skips the removal when
                // nmeaaSub was left null.
                nmeaaSub.typesChanged += this.Port_CurrentChanged;                

                updateUI(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), Lorlerix.API.Logging.EventType.Error);
            }
        }


        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (nmeaaSub != null)
            {
                nmeaaSub.typesChanged -= this.Port_CurrentChanged;
            }
        }

        public ObservableCollection<TextWheelItem> buildList()
        {
            ObservableCollection<TextWheelItem> list = new ObservableCollection<TextWheelItem>();

            // The list is cleared first because the wheel is rebuilt from the subscriber on every
            // refresh rather than merged with earlier choices.
            selectedNMEAaStrings.Clear();

            // HDT is appended at most once, on the first build for a heading card; the Contains
            // check stops later rebuilds from adding it again.
            if (oem6.IsHeadingCard && !allowedMessages.Contains("HDT"))
            {
                var modMessages = allowedMessages.ToList();
                modMessages.Add("HDT");
                allowedMessages = modMessages.ToArray();
            }

            foreach (string s in allowedMessages)
            {
                TextWheelItem item = new TextWheelItem(s);
                item.ShowCheckboxIcon = true;
                // An entry starts ticked when the subscriber already carries that sentence; for
                // example, a subscriber with GGA and RMC opens with those two checked.
                item.IsSelectedItem = nmeaaSub.types.Contains((Lorlerix.API.NMEAFilter.NMEAType)System.Enum.Parse(typeof(NMEAType), s));
                list.Add(item);
                if (item.IsSelectedItem)
                {
                    selectedNMEAaStrings.Add(s);
                }
            }

            return list;
        }

        private void updateUI(object sender, EventArgs args)
        {
            nmeaaMessages.loadList(buildList());
            updateWarning();
        }

        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            var item = nmeaaMessages.SelectedItem;
            string itemName = item.Name;

            // The comparison ignores case, so a name that differs only in case is not added twice.
            bool alreadyEnabled = selectedNMEAaStrings.Contains(itemName, StringComparer.OrdinalIgnoreCase);
            if (!alreadyEnabled)
            {
                selectedNMEAaStrings.Add(itemName);
            }

            item.IsSelectedItem = true;

            updateWarning();
        }

        private void EnableAll_Click(object sender, RoutedEventArgs e)
        {
            selectedNMEAaStrings.Clear();
            for (int i = 0; i < nmeaaMessages.ItemList.Count; i++)
            {
                selectedNMEAaStrings.Add(nmeaaMessages.ItemList[i].Name);
                (nmeaaMessages.ItemList[i]).IsSelectedItem = true;
            }

            updateWarning();
        }

        private void Disable_Click(object sender, RoutedEventArgs e)
        {
            var item = nmeaaMessages.SelectedItem;
            string itemName = item.Name;
            for (var x = 0; x < selectedNMEAaStrings.Count; x++)
            {
                if (String.Compare(selectedNMEAaStrings[x].ToString(), itemName, true) == 0)
                {
                    selectedNMEAaStrings.Remove(itemName);
                }
            }

            item.IsSelectedItem = false;
            updateWarning();
        }

        private void DisableAll_Click(object sender, RoutedEventArgs e)
        {
             selectedNMEAaStrings.Clear();
             for (int i = 0; i < nmeaaMessages.ItemList.Count; i++)
             {
                (nmeaaMessages.ItemList[i]).IsSelectedItem = false;
             }

            updateWarning();
        }

        private void updateWarning()
        {
            //First check for multiple position strings, if so suppress
            bool message1 = selectedNMEAaStrings.Contains(GLL) && selectedNMEAaStrings.Contains(GGA);
            // When GGA and GLL are both ticked, the warning is shown and the method returns before
            // it can be hidden; the selection itself is still allowed.
            if (message1)
            {
                //There is multiple position string warning
                warningLine1.Content = "Multiple Position Strings";
                warningLine2.Content = "Currently Selected";
                DisplayWarning = true;
                return;
            }

            //Hide the warning if all checks are clear
            DisplayWarning = false;
        }

        private bool ConfigsAreTheSame(ISubscriber originalSubscriberSettings, ISubscriber newSubscriberSetting)
        {
            bool precisionSame = GetNewPrecisionRequirement() == oem6.Control.Precision.Value;

            return precisionSame;
        }

        //builds subscriber settings based on user input
        Subscriber GetUserSettings()
        {
            // Starts from the current subscriber, then adds each type whose wheel item is ticked.
            Subscriber subscriber = new Subscriber(nmeaaSub);

            //For each item is a selected type?, then add it to the subscriber
            foreach (TextWheelItem item in nmeaaMessages.ItemList)
            {
                if (FindTextWheelItem(item.Name).IsSelectedItem == true)
                {
                    subscriber.types.Add((NMEAType)System.Enum.Parse(typeof(NMEAType), item.Name));
                }
            }

            return subscriber;
        }

        private int GetNewPrecisionRequirement()
        {
            return oem6.Control.Precision.Value;
        }

        /// <summary>
        /// Returns the first wheel item with exactly this name, comparing case-sensitively, or null
        /// when none matches.
        /// </summary>
        TextWheelItem FindTextWheelItem(string itemName)
        {
            foreach (TextWheelItem item in nmeaaMessages.ItemList)
            {
                if (item.Name == itemName)
                {
                    return item;
                }
            }
            return null;
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            Subscriber userSubSettings = GetUserSettings();

            //commit changes
            nmeaaSub.UpdateSubscription(userSubSettings);

            btnEnter.IsEnabled = false;

            int newPrecisionSetting = GetNewPrecisionRequirement();
            if (newPrecisionSetting != oem6.Control.Precision.Value)
            {
                // This handler is attached only for one change: Precision_ValueChanged removes
                // itself once the new value is reported, and unloading the window also removes it.
                oem6.Control.Precision.ValueChanged += this.Precision_ValueChanged;

                oem6.Control.Precision.Value = newPrecisionSetting;
            }

            // Calls the change handler directly so the wheel is rebuilt from the subscriber and
            // Enter is re-enabled even if no typesChanged event arrives.
            Port_CurrentChanged(this, null);
        }

        private void Precision_ValueChanged(object sender, EventArgs e)
        {
            btnEnter.IsEnabled = true;
            oem6.Control.Precision.ValueChanged -= this.Precision_ValueChanged;
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            oem6.Control.Precision.ValueChanged -= this.Precision_ValueChanged;
        }

        private void Port_CurrentChanged(object sender, EventArgs e)
        {
            btnEnter.IsEnabled = true;
            updateUI(this, EventArgs.Empty);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// The warning is set to Hidden rather than Collapsed, so its space stays reserved in the
        /// layout.
        /// </summary>
        private bool DisplayWarning
        {
            get { return (warningMessage.Visibility == Visibility.Visible); }
            set { warningMessage.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }
    }
}
