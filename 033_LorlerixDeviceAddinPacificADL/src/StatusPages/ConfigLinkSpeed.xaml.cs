/*
 * Lets the user set the active channel's transmission rate to one of two fixed bitrates and keeps
 * that choice in step with the device. On load, the page subscribes to padl channel changes and to
 * rateSelector selections, then fills the selector. A user selection is written back as an updated
 * copy of the active channel through padlConfig. A later ChannelChanged for the active index
 * pushes the new rate text back to the selector.
 */
namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.DeviceAddin.PacificADL.Code;
    using Lorlerix.Device.Generic.UI;    
    using Lorlerix.Utils;

    /// <summary>
    /// Interraction logic for ConfigLinkSpeed.xaml
    /// </summary>
    public partial class ConfigLinkSpeed : MonitorPage
    {
        /// <summary>
        /// Channel edits are written through this interface, while current values are read from
        /// padl.
        /// </summary>
        private ICorrectionDeviceConfig padlConfig = AddInUI.Instance.CorrectionDevice;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigLinkSpeed() : base(-1)
        { InitializeComponent(); }

        #region Delegates tying
        /// <summary>
        /// Loaded event handler for this user control
        /// </summary>        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            padl.ChannelChanged += new IndexedDataUpdateHandler(padl_ChannelChanged);
            rateSelector.SelectionChanged += new GenericSelector.SelectionChangedHandler(rateSelector_SelectionChanged);
            Initialise();
        }

        /// <summary>
        /// Unloaded event handler for this user control
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here stops channel updates from reaching a page that is no longer shown.
            padl.ChannelChanged -= new IndexedDataUpdateHandler(padl_ChannelChanged);
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Inits the collection view
        /// </summary>
        private void Initialise()
        {
            int[] bitrates = {4800, 9600};
            ObservableCollection<KVPair<string, object>> bitrateCollection = new ObservableCollection<KVPair<string, object>>();

            // With no active channel, the selector is never initialised, so no rate is offered.
            if (padl.ActiveChannel != null)
            {
                KVPair<string, object> current = null;
                foreach (int bitrate in bitrates)
                {
                    // The label is the rate as text, such as "9600". The value is the boxed int
                    // that rateSelector_SelectionChanged unboxes.
                    KVPair<string, object> newPair = new KVPair<string, object>(bitrate.ToString(), bitrate);
                    bitrateCollection.Add(newPair);

                    // If the active rate is neither 4800 nor 9600, current stays null and no item
                    // is pre-selected.
                    if (bitrate == padl.ActiveChannel.TransmissionRate)
                        current = newPair;
                }

                rateSelector.Initialise(bitrateCollection, null, current);
            }
        }
        #endregion Initialisation

        #region events
        /// <summary>
        /// Delegate method tied to channel changes
        /// </summary>
        private void padl_ChannelChanged(int index)
        {
            // Changes to other channel indices are ignored.
            if (index == padl.ActiveChannelIndex)
            {
                // This text matches the labels built in Initialise, so "4800" lines up with the
                // 4800 item.
                rateSelector.UpdateReceived(padl.ActiveChannel.TransmissionRate.ToString());
            }
        }

        /// <summary>
        /// Fired when a new selection is made
        /// </summary>
        private void rateSelector_SelectionChanged(object sender, KVPair<string, object> selection)
        {
            if (selection != null)
            {
                // Generate copy
                StdChannel copy = new StdChannel(padl.ActiveChannel);
                // Update necessary fields
                copy.TransmissionRate = (int) selection.Value;

                // The selector is updated only when padl later raises ChannelChanged for the
                // active index.
                padlConfig.UpdateChannel(copy);
            }
        }
        #endregion events
    }
}
