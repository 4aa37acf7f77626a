namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.DeviceAddin.PacificADL.Code;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Utils;

    /// <summary>
    /// Interraction logic for the squelch config
    /// </summary>
    public partial class ConfigSquelch : MonitorPage
    {
        /// <summary>
        /// Captured once when the page is created.
        /// </summary>
        private IUHFDataLinkConfig pcadl = AddInUI.Instance.UHFLink;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigSquelch() : base(-1)
        { InitializeComponent(); }

        #region Delegates tying
        /// <summary>
        /// Loaded event handler for this user control
        /// </summary>        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before Initialise so a change during setup is still shown.
            padlLink.SquelchChanged += new DataUpdateHandler(padl_SquelchChanged);
            squelchSelector.SelectionChanged += new GenericSelector.SelectionChangedHandler(squelchSelector_SelectionChanged);
            Initialise();
        }

        /// <summary>
        /// Unloaded event handler for this user control
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detached on unload so the link stops calling into this page.
            padlLink.SquelchChanged -= new DataUpdateHandler(padl_SquelchChanged);
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Pulls in squelch enums, and initialises the UI View
        /// </summary>
        private void Initialise()
        {
            ObservableCollection<KVPair<string, object>> items = new ObservableCollection<KVPair<string, object>>();
            // Only these three levels are offered, in this display order.
            SquelchLevel[] levels = { SquelchLevel.Medium, SquelchLevel.Low, SquelchLevel.Off };

            Dictionary<object, string> original = new Dictionary<object, string>();
            KVPair<string, object> current = null;
            foreach (SquelchLevel level in levels)
            {
                KVPair<string, object> newPair = new KVPair<string, object>(Lorlerix.DeviceAddin.PacificADL.Utils.MakeLabel(level.ToString()), level);
                items.Add(newPair);
                // Add "original" text
                original[level] = level.ToString();
                // A device level outside the list leaves no selection.
                if (level == padlLink.Squelch)
                    current = newPair;
            }

            squelchSelector.Initialise(items, original, current);
        }
        #endregion Initialisation

        #region events
        /// <summary>
        /// Delegate method tied to PADL Link Squelch changes
        /// </summary>
        private void padl_SquelchChanged()
        {
            // Passes the formatted label, matching the item labels built in Initialise.
            squelchSelector.UpdateReceived(Lorlerix.DeviceAddin.PacificADL.Utils.MakeLabel(pcadl.Squelch.ToString()));
        }

        /// <summary>
        /// Fired when the squelch selection is changed in the selector
        /// </summary>
        private void squelchSelector_SelectionChanged(object sender, KVPair<string, object> selection)
        {
            // The value holds the SquelchLevel itself, so it is cast back without parsing.
            if (selection != null)
                pcadl.Squelch = (SquelchLevel)selection.Value;
        }
        #endregion events
    }
}
