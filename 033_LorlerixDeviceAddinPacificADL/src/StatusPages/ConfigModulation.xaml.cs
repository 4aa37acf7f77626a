namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.DeviceAddin.PacificADL.Code;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Device.PacificADL;
    using Lorlerix.Utils;

    /// <summary>
    /// Interraction logic for the configuration page for the Modulation types
    /// </summary>
    public partial class ConfigModulation : MonitorPage
    {
        private ObservableCollection<KVPair<string, object>> modulations;
        /// <summary>
        /// Captured once when the page is created.
        /// </summary>
        private IUHFDataLinkConfig pcadl = AddInUI.Instance.UHFLink;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigModulation() : base(-1)
        { InitializeComponent(); }

        #region Delegates tying
        /// <summary>
        /// Loaded event handler for this user control
        /// </summary>        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before Initialise so a change during setup is still shown.
            padlLink.ModulationChanged += new DataUpdateHandler(padl_ModulationChanged);
            modulationSelector.SelectionChanged += new GenericSelector.SelectionChangedHandler(modulationSelector_SelectionChanged);
            Initialise();
        }

        /// <summary>
        /// Unloaded event handler for this user control
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detached on unload so the link stops calling into this page.
            padlLink.ModulationChanged -= new DataUpdateHandler(padl_ModulationChanged);
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Pulls in modulations types, and initialises the UI View
        /// </summary>
        private void Initialise()
        {
            modulations = new ObservableCollection<KVPair<string, object>>();
            KVPair<string, object> current = null;
            // Raw modulation mapped to its lookup text; a duplicate supported modulation throws
            // here.
            Dictionary<object, string> original = new Dictionary<object, string>();
            string currentModulation = padlLink.Modulation;

            foreach (string mod in padlLink.SupportedModulations)
            {
                // Modulations are shown unformatted, so the label and the value are the same
                // string.
                KVPair<string, object> newPair = new KVPair<string, object>(mod, mod);
                modulations.Add(newPair);
                original.Add(mod, PCADLLookup.Lookup(mod));

                // If no entry matches, the selector starts with no selection.
                if (mod == currentModulation)
                    current = newPair;
            }

            modulationSelector.Initialise(modulations, original, current);
        }
        #endregion Initialisation

        #region events
        /// <summary>
        /// Delegate method tied to PADL Link Modulation Changes
        /// </summary>
        private void padl_ModulationChanged()
        {
            // Unlike FEC and squelch, the raw value is passed because the labels here are
            // unformatted.
            modulationSelector.UpdateReceived(pcadl.Modulation);
        }

        /// <summary>
        /// Fired when the where a selection is made in the modulationSelector control
        /// </summary>
        /// <param name="selection">The currently selected kv pair.</param>
        private void modulationSelector_SelectionChanged(object sender, KVPair<string, object> selection)
        {
            if (selection != null)
                pcadl.Modulation = (string)selection.Value;
        }
        #endregion events
    }
}
