/*
 * Shows one user-configurable beam of the L-band demodulator at a time and lets the user edit or
 * delete it. On load the page copies every controller channel into beamTable, keyed by ChannelID.
 * It then fills the beams spinner with the controller's user-configurable beam IDs and subscribes
 * to the controller's channel events. The spinner selection and those events all lead into
 * Refresh, which rebuilds current from beamTable and raises change notifications for the bound
 * BeamName, BeamFrequency and BeamRate properties. Edit and delete both hand a channel
 * configuration back to the controller, and unloading stops channel monitoring and removes the
 * event handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lorlerix.Device.Generic.UI;
using Lorlerix.DeviceAddin.SeptentrioLBR1;
using System.ComponentModel;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Utils;
using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for ReadUserBeams.xaml
    /// </summary>
    public partial class ReadUserBeams : Page, INotifyPropertyChanged
    {
        private ObservableCollection<KVPair<string, object>> beamItems;
        /// <summary>
        /// Read once when the page object is created, so the controller must already be set up by
        /// then; the page keeps this reference for its whole lifetime.
        /// </summary>
        private IDemodulatorConfig lbr1 = SeptentrioLBR1.Instance.Controller;

        /// <summary>
        /// Built from the beamTable entry by Refresh; null when the selected ID has no channel or
        /// its channel was deleted, which blanks the frequency and rate and disables delete.
        /// </summary>
        private Beam current;
        /// <summary>
        /// Maps ChannelID to channel; a deleted channel keeps its key with a null value, which
        /// Refresh treats the same as a missing key.
        /// </summary>
        private Dictionary<string, IChannel> beamTable;

        /// <summary>
        /// Transmission rates in bps that are passed to the edit page.
        /// </summary>
        int[] dataRates;

        public ReadUserBeams()
        {
            dataRates = new int[] { 600, 1200, 2400, 4800 };
        }

        #region Binding Properties

        public string BeamName
        {
            get
            {
                // Reads the spinner selection directly, with no null check, so this
                // binding should only be evaluated once a beam is selected.
                return beams.Selection.Key;
            }
        }

        public string BeamFrequency
        {
            get
            {
                if (current == null)
                    return "";

                // Converts Hz to MHz in decimal, e.g. 1545500000 gives "1545.5 MHz".
                decimal Hz = (decimal)current.Frequency / 1000000;
                return Hz.ToString() + " MHz";
            }
        }

        public string BeamRate
        {
            get
            {
                if (current == null)
                    return "";

                return current.TransmissionRate.ToString() + " bps";
            }
        }

        #endregion

        #region Page Management

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // Has to run before beams, deleteBeam and DataContainer are used below.
                InitializeComponent();

                beamTable = new Dictionary<string, IChannel>();
                for (int i = 0; i < lbr1.ChannelCount; ++i)
                {
                    IChannel channel = lbr1.GetChannel(i);
                    beamTable[channel.ChannelID] = channel;
                }


                beamItems = new ObservableCollection<KVPair<string, object>>();
                foreach (string id in lbr1.UserConfigurableBeams)
                {
                    beamItems.Add(new KVPair<string,object>(id, id));
                }

                
                // Attached before LoadItems, so any selection event raised while the items load
                // also reaches Refresh.
                beams.SelectionChanged += new LD6LCDListSpinner.SelectionChangedHandler(beams_SelectionChanged);
                beams.LoadItems(beamItems, 0);

                lbr1.ChannelDeleted += new ChannelDeletedHandler(lbr1_ChannelDeleted);
                lbr1.ChannelChanged += new IndexedDataUpdateHandler(lbr1_ChannelChanged);
                lbr1.ActiveChannelChanged += new DataUpdateHandler(lbr1_ActiveChannelChanged);

                // Starts monitoring the active channel; Page_Unloaded stops all monitors.
                lbr1.StartChannelMonitor(lbr1.ActiveChannel);

                #region Setup Binding Contexts

                DataContainer.DataContext = this;
                #endregion
            }
            catch (Exception except)
            {
                // Any failure during setup is logged rather than thrown, which can leave the page
                // partly initialised.
                EventReport report;
                report = new EventReport("Caught Exception", EventType.Error, "System", except.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            lbr1.StopChannelMonitors();

            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            lbr1.ChannelDeleted -= new ChannelDeletedHandler(lbr1_ChannelDeleted);
            lbr1.ChannelChanged -= new IndexedDataUpdateHandler(lbr1_ChannelChanged);
            lbr1.ActiveChannelChanged -= new DataUpdateHandler(lbr1_ActiveChannelChanged);           
        }

        #endregion

        #region Beam Monitors and Evens

        private void lbr1_ActiveChannelChanged()
        {
            // Refreshes only when the newly active channel is the one shown, so that the delete
            // button's active check is evaluated again.
            if (beams.Selection != null &&
                lbr1.ActiveChannel != null &&
                lbr1.ActiveChannel.ChannelID == beams.Selection.Key)
            {
                Refresh(lbr1.ActiveChannel.ChannelID);
            }
        }

        private void lbr1_ChannelChanged(int index)
        {
            IChannel channel = lbr1.GetChannel(index);

            // Stores a fresh Beam built from the updated channel so that later Refresh calls see
            // the new values.
            beamTable[channel.ChannelID] = new Beam(channel);

            if (beams.Selection != null && channel.ChannelID == beams.Selection.Key)
            {
                Refresh(channel.ChannelID);
            }
        }

        private void lbr1_ChannelDeleted(string channelID)
        {
            if (beamTable.ContainsKey(channelID))
            {
                // Kept as a null entry instead of being removed.
                beamTable[channelID] = null;
            }

            if (beams.Selection != null && channelID == beams.Selection.Key)
            {
                Refresh(channelID);
            }
        }

        #endregion
        
        #region Event Handling

        private void beams_SelectionChanged(object sender, KVPair<string, object> newSelection)
        {
            string id = newSelection.Key;
            Refresh(id);            
        }

        /// <summary>
        /// Looks the ID up in beamTable and wraps a non-null entry in a new Beam. It then
        /// recomputes whether delete is allowed and notifies the three bound properties.
        /// </summary>
        private void Refresh(string id)
        {
            IChannel beam;

            if (beamTable.ContainsKey(id))
            {
                beam = beamTable[id];
                if (beam != null)
                {
                    current = new Beam(beamTable[id]);                    
                }
                else
                {
                    current = null;
                }
            }
            else
            {
                current = null;
            }

            bool hasBeam = !(current == null);
            // Delete needs a beam that is not the active channel. With active "B", current "A"
            // enables it and current "B" disables it; with no current beam it stays disabled
            // whatever is active.
            bool notActive = lbr1.ActiveChannel == null || (hasBeam && current.ChannelID != lbr1.ActiveChannel.ChannelID);

            deleteBeam.IsEnabled = hasBeam && notActive;

            RaisePropertyChanged("BeamName");
            RaisePropertyChanged("BeamFrequency");
            RaisePropertyChanged("BeamRate");
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            IChannelConfig channel = current;
            // A selected ID with no channel yet is edited as a new StdChannel flagged with
            // channeladd.
            if (beams.Selection != null && channel == null)
            {
                channel = new StdChannel(beams.Selection.Key);
                channel.ChannelExtrasConfig["channeladd"] = "true";
            }
                       
            if (channel != null)
            {
                
                ManualChannelEditPage page = new ManualChannelEditPage(lbr1, channel, dataRates);
                
                // Frequency limits are 1525 to 1559 in MHz units; the 0.000001 scale matches the
                // Hz-to-MHz factor used by BeamFrequency.
                page.MaxValue = 1559;
                page.MinValue = 1525;
                page.EditFrequencyScale = 0.000001m;
                page.DecimalPlaces = 4;
                page.FrequencyUnits = "MHz";
                page.PageIndex = DeviceWindow.Navigator.CurrentIndex;
                page.Show();
            }
        }

        private void deleteBeam_Click(object sender, RoutedEventArgs e)
        {
            if (current == null)
                return;

            // Disabled straight away; the next Refresh recomputes it.
            deleteBeam.IsEnabled = false;

            IChannelConfig channel = current;
            // The delete request travels as a channeldelete flag in the channel's extras, passed
            // to UpdateChannel.
            channel.ChannelExtrasConfig["channeldelete"] = "true";
            lbr1.UpdateChannel(channel);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

}
