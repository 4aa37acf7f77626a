namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.DeviceAddin.PacificADL.Code;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Device.PacificADL;
    using Lorlerix.Utils;

    /// <summary>
    /// Views/Configures local corrections
    /// </summary>
    public partial class ConfigErrorCorrection : MonitorPage
    {
        /// <summary>
        /// Captured once when the page is created, so a later change to UHFLink is not seen here.
        /// </summary>
        private IUHFDataLinkConfig pcadl = AddInUI.Instance.UHFLink;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigErrorCorrection() : base(-1)
        { InitializeComponent(); }

        #region Delegates tying
        /// <summary>
        /// Loaded event handler for this user control
        /// </summary>        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before Initialise so a change arriving while the list is
            // built is still shown.
            padlLink.ErrorCorrectionChanged += new Lorlerix.API.DataUpdateHandler(padl_ErrorCorrectionChanged);
            fecSelector.SelectionChanged += new GenericSelector.SelectionChangedHandler(fecSelector_SelectionChanged);
            Initialise();
        }

        /// <summary>
        /// Unloaded event handler for this user control
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detached on unload so the link does not keep calling into a page that is no longer
            // shown.
            padlLink.ErrorCorrectionChanged -= new Lorlerix.API.DataUpdateHandler(padl_ErrorCorrectionChanged);
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Pulls in fec's, and initialises the UI View
        /// </summary>
        private void Initialise()
        {
            ObservableCollection<KVPair<string, object>> fecs = new ObservableCollection<KVPair<string, object>>();
            KVPair<string, object> current = null;
            // Maps each raw FEC value to the text from PCADLLookup; a duplicate entry in
            // SupportedErrorCorrections throws here.
            Dictionary<object, string> original = new Dictionary<object, string>();
            // Read once before the loop so every entry is compared with the same current value.
            string currentFec = padlLink.ErrorCorrection;

            foreach (string fec in padlLink.SupportedErrorCorrections)
            {
                // The label is the formatted name and the value the raw string, which is written
                // back to the device when selected.
                KVPair<string, object> newPair = new KVPair<string, object>(Lorlerix.DeviceAddin.PacificADL.Utils.MakeLabel(fec), fec);
                fecs.Add(newPair);
                original.Add(fec, PCADLLookup.Lookup(fec));

                // If nothing matches the current value, current stays null and the selector starts
                // with no selection.
                if (fec == currentFec)
                    current = newPair;
            }

            fecSelector.Initialise(fecs, original, current);
        }
        #endregion Initialisation

        #region events
        /// <summary>
        /// Delegate method tied to PADL Link FEC changes
        /// </summary>
        private void padl_ErrorCorrectionChanged()
        {
            // Passes the formatted label, matching the keys the selector was built with.
            fecSelector.UpdateReceived(Lorlerix.DeviceAddin.PacificADL.Utils.MakeLabel(pcadl.ErrorCorrection));
        }

        /// <summary>
        /// Fired when the user changes their FEC selection
        /// </summary>
        /// <param name="selection">The chosen KV pair</param>
        private void fecSelector_SelectionChanged(object sender, KVPair<string, object> selection)
        {
            // A null selection is ignored, so nothing is written to the device.
            if (selection != null)
                pcadl.ErrorCorrection = (string)selection.Value;
        }
        #endregion events
    }
}
