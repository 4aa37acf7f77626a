using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.DeviceAddIn.SeptentrioAsteRx;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInViews;
using Lorlerix.DeviceAddin.SeptentrioAsteRx;

namespace Lorlerix.DeviceAddIn.SeptentrioAsteRx.ConfigPages
{
    /// <summary>
    /// Interaction logic for EditNMEAMessagesPage.xaml
    /// </summary>
    public partial class EditNMEAMessagesPage : StaticLD6LCDWindow
    {
        private string comPort;
        private SeptentrioAsteRx2 asterx;
        private IPortConfig nmeaPorts;

	    private const string GGA = "GGA";
	    private const string GGX = "GGX";
	    private const string GLL = "GLL";
	    private const string HDT = "HDT";
	    private const string HRP = "HRP";

        /// <summary>
        /// Order is the order the wheel shows. HDT and HRP are removed on Load for non-AsteRx2eH
        /// modules and GGX for the AsteRx2eH COM4 port, so later code must check allowedMessages
        /// before assuming GGX is on the wheel.
        /// </summary>
        private List<string> allowedMessages = new List<string> { GGA, GGX, GLL, "VTG", "ZDA", "GST", "GSA", "GSV", "GNS", "GRS", "RMC", HDT, HRP};	// All NMEA strings supported by Lorlerix GNSS Receivers
        /// <summary>
        /// Names the page currently treats as enabled. It is rebuilt from the receiver in
        /// buildList, then changed locally by the buttons, and drives only the warning. The values
        /// written to the receiver come from the wheel items.
        /// </summary>
        private List<string> selectedNMEAStrings = new List<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title">Page title</param>
        /// <param name="comPort">COM Port to update</param>
        public EditNMEAMessagesPage(string title, string comPort)
        {
            InitializeComponent();

            this.title.Content = title;
            this.comPort = comPort;
        }

        //******************************************************
        // 
        // Event Handlers
        //
        //******************************************************
        /// <summary>
        /// Responds to the Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The singleton must be taken before IsAsteRx2eH is read, because that property
                // dereferences asterx.
                asterx = SeptentrioAsteRx2.Instance; // get a reference to the module that we will be using              

                if ( !IsAsteRx2eH )
                {                    
                    // Remove messages that are not supported on AsteRx2.v2 EG Heading messages
                    allowedMessages.Remove(HDT);
                    allowedMessages.Remove(HRP);                    
                }
                else if( comPort == "COM4" )
                {
                    // Remove messages that are not supported on AsteRx2eH COM4 port EG GGX not supported as ASCII string.
                    allowedMessages.Remove(GGX);
                }

                // Find the ports associated with this COM port
                nmeaPorts = asterx.Control.Port.Find(comPort);

                // update the form with the current settings
                nmeaPorts.Changed += Port_CurrentChanged;
                // Subscribing before the first refresh means a receiver change is not missed
                // between the two. Page_Unloaded detaches this handler.
                updateUI(this, EventArgs.Empty);
            }
			catch(Exception ex)
			{
				// Any failure here leaves nmeaPorts possibly null. Page_Unloaded checks for that
				// before unsubscribing.
				AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
			}
        }

        /// <summary>
        /// Unsubscribes from events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribe from events
            if(nmeaPorts != null)
            {
                nmeaPorts.Changed -= Port_CurrentChanged;
            }
        }

        //******************************************************
        // 
        // Methods
        //
        //******************************************************
        /// <summary>
        /// Indicates if the AsteRx module is an AsteRx2eH version
        /// </summary>
        private bool IsAsteRx2eH
        {
            get
            {
                // This is an exact, case-sensitive match on the module's display name. Any other
                // name is treated as the plain AsteRx2.
                return asterx.Module.DisplayName == "AsteRx2eH";
            }
        }
        
        /// <summary>
        /// Builds a new ObservableCollection of TestWheelItems to show on the form.
        /// </summary>
        /// <returns>ObservableCollecion of TextWheelItems</returns>
        private ObservableCollection<TextWheelItem> buildList()
        {
            ObservableCollection<TextWheelItem> itemList = new ObservableCollection<TextWheelItem>();
            
            selectedNMEAStrings.Clear(); // Start with empty list            

            // Precision 2 means GGX is the active GGA-type sentence, and any other value means GGA
            // is.
            bool requiresPrecision = asterx.Control.Precision.Value == 2;

            // iterate all active messages, getting there current enable/disable status from the receiver
            foreach (String text in allowedMessages)
            {
                // The lookup by name may return null, in which case the message is left off the
                // wheel.
                IMessageSupportConfig ms = nmeaPorts.Find(text);
                if(text == GGX)
                {
                    // Text GGX uses the enable/disable status of GGA as these two message strings are mutually exclusive
                    ms = nmeaPorts.Find(GGA);
                }

                if (ms != null && ms.IsSupported)
                {
                    TextWheelItem itemListValue = new TextWheelItem(text);
                    itemListValue.ShowCheckboxIcon = true;

                    // GGX and GGA share GGA's enabled flag, so when both are on the wheel precision
                    // decides which one shows as ticked. For example, at precision 2 with GGA
                    // enabled, GGX is ticked and GGA is not.
                    if ((text == GGX && !requiresPrecision) || (text == GGA && requiresPrecision && allowedMessages.Contains(GGX)))
                    {
                        // These messages are mutually exclusive
                        itemListValue.IsSelectedItem = false;
                    }
                    else
                    {
                        itemListValue.IsSelectedItem = ms.IsEnabled;
                    }

                    itemList.Add(itemListValue);

                    if (itemListValue.IsSelectedItem)
                    {
                        selectedNMEAStrings.Add(text);
                    }
                }
            }

            return itemList;
        }

        /// <summary>
        /// Updates the form
        /// </summary>
        private void updateUI(object sender, EventArgs args)
        {
            nmeaMessages.loadList(buildList());

            updateWarning();
        }
        
        /// <summary>
        /// Enable the selected message string
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            TextWheelItem item = nmeaMessages.SelectedItem;
            string selectedItemName = item.Name;

		    // The lookup is case-insensitive, but the GGA/GGX checks below use exact comparison.
		    bool isEnabled =  selectedNMEAStrings.Contains(selectedItemName, StringComparer.OrdinalIgnoreCase);

            // Enabling GGA disables GGX if it was previously enabled.   
            // Same goes the other way around.
            if (!isEnabled)
            {
                if(selectedItemName == GGA)
                {
                    if(selectedNMEAStrings.Contains(GGX))
                    {
                        // Disable GGX
                        TextWheelItem ggxItem = FindTextWheelItem(GGX);
                        if(ggxItem != null)
                        {
                            ggxItem.IsSelectedItem = false;
                        }
                        selectedNMEAStrings.Remove(GGX);
                    }
                }
                else if(selectedItemName == GGX)
                {
                    if (selectedNMEAStrings.Contains(GGA))
                    {
                        // Disable GGA
                        TextWheelItem ggaItem = FindTextWheelItem(GGA);
                        if(ggaItem != null)
                        {
                            ggaItem.IsSelectedItem = false;
                        }                        
                        selectedNMEAStrings.Remove(GGA);
                    }
                }                

                // The name is added only when it was absent, so the list holds no duplicates from
                // Enable.
                selectedNMEAStrings.Add(selectedItemName);
            }            

            // The item is ticked even when it was already enabled, so the wheel and the list
            // agree.
            item.IsSelectedItem = true;        
            updateWarning();
        }

        /// <summary>
        /// Enables all the message strings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EnableAll_Click(object sender, RoutedEventArgs e)
        {
            selectedNMEAStrings.Clear();

            bool requiresPrecision =  asterx.Control.Precision.Value == 2;

            for (int i=0; i < nmeaMessages.ItemList.Count; i++ )
            {
                // A message is enabled unless it is the GGA/GGX variant that the current precision
                // excludes; without GGX on the wheel GGA is always enabled. The receiver's precision
                // is not changed here.
                if((nmeaMessages.ItemList[i].Name == GGA  && (requiresPrecision == false || !allowedMessages.Contains(GGX)))
                    || (nmeaMessages.ItemList[i].Name == GGX && requiresPrecision == true)
                    || (nmeaMessages.ItemList[i].Name != GGA  && nmeaMessages.ItemList[i].Name != GGX))
                {                    
                    selectedNMEAStrings.Add(nmeaMessages.ItemList[i].Name);          
                    nmeaMessages.ItemList[i].IsSelectedItem = true;
                }
            }
            updateWarning();
        }

        /// <summary>
        /// Disables the selected message string
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Disable_Click(object sender, RoutedEventArgs e)
        {
            TextWheelItem item = nmeaMessages.SelectedItem;
            string selectedItemName = item.Name;

            for (int i=0; i < selectedNMEAStrings.Count; i++ )
            {
                // A case-insensitive match triggers the removal, but Remove itself compares
                // exactly. After a removal the loop goes on with the shifted index.
                if (string.Compare(selectedNMEAStrings[i], selectedItemName, true) == 0)
                {
                    selectedNMEAStrings.Remove(selectedItemName);
                }
            }

            item.IsSelectedItem = false;
            updateWarning();
        }

        /// <summary>
        /// Disables all the message strings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisableAll_Click(object sender, RoutedEventArgs e)
        {
            selectedNMEAStrings.Clear();
            for (int i=0; i < nmeaMessages.ItemList.Count; i++ )
            {
                TextWheelItem item = nmeaMessages.ItemList[i];
                item.IsSelectedItem = false;
            }
            updateWarning();
        }

        /// <summary>
        /// Updates the warning messages on the form
        /// </summary>
        private void updateWarning()
        {
            // Check if the message has multiple position strings GLL and GGA/GGX
            if(selectedNMEAStrings.Contains(GLL) && (selectedNMEAStrings.Contains(GGA) || selectedNMEAStrings.Contains(GGX)))
            {
                // Display the warning
                warningLine1.Content = "Multiple Position Strings";
                warningLine2.Content = "Currently Selected";
                DisplayWarning = true;
            }
            else
            {
                // No warning required
                DisplayWarning = false;
            }
        }

        /// <summary>
        /// Checks if the port settings are the same
        /// </summary>
        /// <param name="originalPortSettings"></param>
        /// <param name="newPortSetting"></param>
        /// <returns></returns>
        private bool ConfigsAreTheSame(IPortConfig originalPortSettings, IPortConfig newPortSetting)
        {
            // Only names present in the original are compared, so an extra entry that exists only
            // in the new config is not seen.
            foreach (IMessageSupportConfig originalPortSetting in originalPortSettings.Configs)
            {
                IMessageSupportConfig newPortSettingValue = newPortSetting.Find(originalPortSetting.Name);

                if (newPortSettingValue == null)
                {
                    return false;
                }

                // determine if all config properties are equal
                if (newPortSettingValue.IsSupported != originalPortSetting.IsSupported)
                {
                    return false;
                }

                if (newPortSettingValue.IsEnabled != originalPortSetting.IsEnabled)
                {
                    return false;
                }
            }

            // A change in precision alone still counts as a difference, even when every message
            // flag matches.
            if(GetNewPrecisionRequirement() != asterx.Control.Precision.Value)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the current user settings for the form
        /// </summary>
        /// <returns>IPortSetting with the user configurations</returns>
        private PortConfig GetUserSettings()
        {
            PortConfig userSettings = new PortConfig();
            // Init starts from the receiver's current flags, so unsupported or filtered-out
            // messages keep their existing values.
            userSettings.Init(nmeaPorts);

            foreach (IMessageSupportConfig userSetting in userSettings.Configs)
            {
                if (userSetting.IsSupported && allowedMessages.Contains(userSetting.Name))
                {
                    if (userSetting.Name == GGX || userSetting.Name == GGA)
                    {
                        // Set both GGX/GGA as they are mutually exclusive
                        userSetting.IsEnabled = FindTextWheelItem(GGA).IsSelectedItem
                        || (allowedMessages.Contains(GGX) && FindTextWheelItem(GGX).IsSelectedItem);
                    }
                    else
                    {
                        // This assumes every supported, allowed message has a wheel item. It does,
                        // because buildList adds exactly those.
                        userSetting.IsEnabled = FindTextWheelItem(userSetting.Name).IsSelectedItem;
                    }
                }
            }

            return userSettings;
        }

        /// <summary>
        /// Gets the new precision level deduced from the user settings
        /// </summary>
        /// <returns>0 for Basic NMEA Strings or 2 for Precise NMEA Strings</returns>
        private int GetNewPrecisionRequirement()
        {
            // Trigger an update of the precision (on the AsteRx2eH this will only update the COM3 PPS precision)
            if (!IsAsteRx2eH || comPort == "COM3")
            {
                // FindTextWheelItem(GGA) is dereferenced without a null check, so it relies on GGA
                // being supported on this port. GGA wins when both GGA and GGX are ticked.
                if (FindTextWheelItem(GGA).IsSelectedItem)
                {
                    // AsteRx2 needs to zero the precision to get the GGA NMEA messages
                    return 0;
                }
                else if (allowedMessages.Contains(GGX) && FindTextWheelItem(GGX).IsSelectedItem)
                {
                    // AsteRx2 needs the precision to be 2 in order to get the GGX NMEA messages
                    return 2;
                }
            }

            // With neither GGA nor GGX ticked, or on an AsteRx2eH port other than COM3, precision
            // stays unchanged.
            return asterx.Control.Precision.Value;
        }

        /// <summary>
        /// Finds a TextWheelItem based on its name
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        private TextWheelItem FindTextWheelItem(string itemName)
        {            
            // This is an exact, case-sensitive match that returns the first hit, or null when
            // there is none.
            foreach (TextWheelItem item in nmeaMessages.ItemList)
            {
                if (item.Name == itemName)
                {
                    return item;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Responds to the event when the user has selected the enter button after selecting the required configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            PortConfig userSettings = GetUserSettings();
            // When nothing differs, nothing is sent and Enter stays enabled.
            if (!ConfigsAreTheSame(nmeaPorts, userSettings))
            {
                // We need to disable the Enter Button until the precision is updated.
                btnEnter.IsEnabled = false;

                // Work out the precision needed by the selected messages
                int newPrecision = GetNewPrecisionRequirement();
                // Enter is re-enabled either by Precision_ValueChanged or by the port's Changed
                // event, whichever fires first.
                if (newPrecision != asterx.Control.Precision.Value)
                {
                    // Subscribe to Precision Updated event
                    asterx.Control.Precision.ValueChanged += Precision_ValueChanged;
                    // The subscription is made before the write so that a synchronous ValueChanged
                    // is still caught.
                    asterx.Control.Precision.Value = newPrecision;
                }

                // Update the receiver
                foreach (IMessageSupportConfig userSetting in nmeaPorts.Configs)
                {
                    if (userSetting.IsSupported && allowedMessages.Contains(userSetting.Name))
                    {
                        // Find is not null-checked here. It relies on userSettings having been
                        // initialised from these same nmeaPorts.
                        userSetting.IsEnabled = userSettings.Find(userSetting.Name).IsEnabled;
                    }
                }
                // The heading display is reset after the message flags are written to the
                // receiver.
                asterx.Heading = "-.-°";
            }
        }

        /// <summary>
        /// Event handler for when the precision has been updated
        /// </summary>
        /// <param name="sender">Not Used</param>
        /// <param name="e">Not Used</param>
        private void Precision_ValueChanged(object sender, EventArgs e)
        {
            // Enable the Enter button
            btnEnter.IsEnabled = true;

            // Unsubscribe from the event
            asterx.Control.Precision.ValueChanged -= Precision_ValueChanged;
        }
        
        /// <summary>
        /// Unsubscribes from the precision updates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler can still be attached if the page unloads before the precision update
            // arrives. Removing a handler that was never added does nothing.
            asterx.Control.Precision.ValueChanged -= Precision_ValueChanged;
        }

        /// <summary>
        /// Event handler for when the port changes its enable/disable state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Port_CurrentChanged(object sender, EventArgs e)
        {
            // Enable the Enter button
            btnEnter.IsEnabled = true;

            // Update the screen
            updateUI(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Indicates if the warning messages should be displayed
        /// </summary>
        private bool DisplayWarning
        {
            get
            {
                return (warningMessage.Visibility == Visibility.Visible);
            }
            set
            {
                warningMessage.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
