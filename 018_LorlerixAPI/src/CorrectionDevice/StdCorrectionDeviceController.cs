/*
 * Provides the shared part of a correction device controller on top of the receiver controller
 * base. Derived classes fill the channel table in SetupChannelStorage during construction and
 * supply the Prepare* commands. The public setters here build and dispatch those commands; apart
 * from a local channel selection when no command is prepared, state changes only where derived
 * code updates the fields and calls the Fire* methods. Channels are matched by ChannelID, and all
 * channel monitors share one command queue, registered with the base monitors on first use and
 * dropped by StopChannelMonitors.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Device;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// A receiver controller for correction devices: it keeps the channel table, the active
    /// channel and the operating mode, turns requested changes into device commands through the
    /// Prepare* methods, and runs channel monitors on their own command queue.
    /// </summary>
    public abstract class StdCorrectionDeviceController : StdReceiverController, ICorrectionDeviceConfig
    {
        public event DataUpdateHandler ActiveChannelChanged;
        public event IndexedDataUpdateHandler ChannelChanged;
        public event ChannelDeletedHandler ChannelDeleted;
        public event DataUpdateHandler OperatingModeChanged;
        public event KeyedDataUpdateHandler<string> StationChanged;

        /// <summary>
        /// The device's channels; derived classes fill it in SetupChannelStorage.
        /// </summary>
        protected List<StdChannel> channels = new List<StdChannel>();
        /// <summary>
        /// Null until a channel is chosen; ActiveChannelIndex finds it with IndexOf, so an object
        /// not in channels reads as -1.
        /// </summary>
        protected StdChannel activeChannel;
        protected string operatingMode = "";

        /// <summary>
        /// How often the channel monitor commands are re-sent.
        /// </summary>
        protected TimeSpan channelMonitorInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Created on the first StartChannelMonitor call and set back to null by
        /// StopChannelMonitors.
        /// </summary>
        private CommandQueue channelMonitor;
        private IStationDatabase stationDatabase;

        protected StdCorrectionDeviceController(int threadID)
            : base(threadID)
        {
            // Runs from this base constructor, before any derived constructor body, so
            // SetupChannelStorage can rely only on derived field initialisers.
            SetupChannelStorage();
            // When the base raises ControllerStarted, the channel table is requested from the
            // device.
            ControllerStarted += new DataUpdateHandler(RequestChannels);
        }

        protected StdCorrectionDeviceController(int threadID, IXMETRA.Timer timer)
            : this(threadID)
        {
        }

        #region Device specifics

        /// <summary>
        /// Fills channels (and sets activeChannel) with the device's channel table.
        /// </summary>
        protected abstract void SetupChannelStorage();

        /// <summary>
        /// The command that reads the channel settings from the device, sent when the controller
        /// starts.
        /// </summary>
        protected abstract IDeviceCommand PrepareChannelRequestCommand();

        /// <summary>
        /// Adds the commands that watch a channel to the monitor queue.
        /// </summary>
        protected abstract void PrepareChannelMonitor(int channelIndex, CommandQueue queue);

        protected abstract IDeviceCommand PrepareOperatingModeUpdate(string newMode);

        protected abstract IDeviceCommand PrepareChannelPropertyUpdate(StdChannel original, IChannel newSettings);

        /// <summary>
        /// The command that selects another channel; with none the selection is made locally.
        /// </summary>
        protected virtual IDeviceCommand PrepareActiveChannelUpdate(StdChannel channel)
        {
            return null;
        }

        #endregion

        private void RequestChannels()
        {
            DispatchDeviceCommand(PrepareChannelRequestCommand());
        }

        #region Operating mode

        public string OperatingMode
        {
            get { return operatingMode; }
            // The setter doesn't store the mode; operatingMode changes only where derived code
            // assigns it, after which FireOperatingMode reports it.
            set { DispatchDeviceCommand(PrepareOperatingModeUpdate(value)); }
        }

        protected void FireOperatingMode()
        {
            // The handler is copied to a local first, so a subscriber leaving between the check
            // and the call can't leave it null; the other Fire methods do the same.
            DataUpdateHandler handler = OperatingModeChanged;
            if (handler != null)
            {
                handler();
            }
        }

        #endregion

        #region Channels

        public int ChannelCount
        {
            get { return channels.Count; }
        }

        public ICollection<string> StreamIDs
        {
            // Builds a new list of the channel IDs in table order on every read.
            get { return channels.ConvertAll(c => c.ChannelID); }
        }

        public IChannel GetChannel(int channelIndex)
        {
            // The index must lie within 0 to ChannelCount-1; otherwise the list indexer throws.
            return channels[channelIndex];
        }

        public int ActiveChannelIndex
        {
            // Reads -1 when nothing is active or when the active object isn't in the table.
            get { return activeChannel == null ? -1 : channels.IndexOf(activeChannel); }
            set
            {
                if (value < 0 || value >= channels.Count)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                StdChannel channel = channels[value];
                IDeviceCommand command = PrepareActiveChannelUpdate(channel);
                // When the device has a selection command it is only dispatched and activeChannel
                // stays as it is; without one the change is made locally, and ActiveChannelChanged
                // fires only if the channel actually differs.
                if (command != null)
                {
                    DispatchDeviceCommand(command);
                }
                else if (channel != activeChannel)
                {
                    activeChannel = channel;
                    FireActiveChannel();
                }
            }
        }

        public IChannel ActiveChannel
        {
            get { return activeChannel; }
            set
            {
                // The match is by ChannelID, so any IChannel with a known ID selects the stored
                // channel; null or an unknown ID is ignored.
                int index = IndexOf(value);
                if (index >= 0)
                {
                    ActiveChannelIndex = index;
                }
            }
        }

        /// <summary>
        /// Sends the changes from the channel of the same ID to the device.
        /// </summary>
        public void UpdateChannel(IChannel channel)
        {
            int index = IndexOf(channel);
            if (index < 0)
            {
                return;
            }
            // The stored channel and the new settings are both passed so the derived command can
            // compare them; the stored channel itself isn't changed here.
            DispatchDeviceCommand(PrepareChannelPropertyUpdate(channels[index], channel));
        }

        private int IndexOf(IChannel channel)
        {
            if (channel == null)
            {
                return -1;
            }
            // First channel whose ID equals the given one by ordinal string comparison, or -1.
            return channels.FindIndex(c => c.ChannelID == channel.ChannelID);
        }

        public void StartChannelMonitor(int channelIndex)
        {
            // Out-of-range indexes, including the -1 that IndexOf gives for an unknown channel,
            // are ignored.
            if (channelIndex < 0 || channelIndex >= channels.Count)
            {
                return;
            }
            // The queue is built once with the current channelMonitorInterval; later calls add the
            // next channel's commands to the same queue, and AddMonitor runs only for a new queue,
            // so it is registered once.
            bool created = channelMonitor == null;
            if (created)
            {
                channelMonitor = new CommandQueue(new DeviceCommandSender(InternalSendMessage), channelMonitorInterval);
                channelMonitor.Description = "Channel monitor";
            }
            PrepareChannelMonitor(channelIndex, channelMonitor);
            if (created)
            {
                AddMonitor(channelMonitor);
            }
        }

        public void StartChannelMonitor(IChannel channel)
        {
            StartChannelMonitor(IndexOf(channel));
        }

        public virtual void StopChannelMonitors()
        {
            if (channelMonitor == null)
            {
                return;
            }
            // The queue is unregistered and flushed before being dropped; the next start builds a
            // new one and picks up any changed interval.
            RemoveMonitor(channelMonitor);
            channelMonitor.FlushQueue();
            channelMonitor = null;
        }

        protected void FireActiveChannel()
        {
            DataUpdateHandler handler = ActiveChannelChanged;
            if (handler != null)
            {
                handler();
            }
        }

        protected void FireChannel(int channelIndex)
        {
            IndexedDataUpdateHandler handler = ChannelChanged;
            if (handler != null)
            {
                handler(channelIndex);
            }
        }

        protected void FireChannelDeleted(string channelID)
        {
            ChannelDeletedHandler handler = ChannelDeleted;
            if (handler != null)
            {
                handler(channelID);
            }
        }

        #endregion

        #region Stations

        public virtual IStationDatabase StationsDB
        {
            get { return stationDatabase; }
            set { stationDatabase = value; }
        }

        /// <summary>
        /// Looks the station up among the channels' reference and heard stations.
        /// </summary>
        public virtual IStation GetStation(string uid)
        {
            // Channels are searched in table order, each channel's reference station before its
            // heard stations; the first UID match wins, and null means no match.
            foreach (StdChannel channel in channels)
            {
                if (channel.ReferenceStation != null && channel.ReferenceStation.UID == uid)
                {
                    return channel.ReferenceStation;
                }
                foreach (IStation station in channel.AllStations)
                {
                    if (station.UID == uid)
                    {
                        return station;
                    }
                }
            }
            return null;
        }

        public virtual void UpdateStation(IStation station)
        {
            // A null stream ID makes UpdateStationForStream copy the overall selection instead of
            // one stream's.
            UpdateStationForStream(null, station);
        }

        /// <summary>
        /// Copies the selection into the controller's copy of the station and reports it.
        /// </summary>
        public virtual void UpdateStationForStream(string streamID, IStation station)
        {
            if (station == null)
            {
                return;
            }
            // The stored copy is found by UID; if it is missing, isn't an IStationConfig, or is
            // the very object passed in, nothing is copied, but StationChanged is still raised.
            IStationConfig stored = GetStation(station.UID) as IStationConfig;
            if (stored != null && !ReferenceEquals(stored, station))
            {
                if (streamID == null)
                {
                    stored.Selected = station.Selected;
                }
                else
                {
                    stored.SetSelectionForStream(streamID, station.SelectionForStream(streamID));
                }
            }
            FireStation(station.UID);
        }

        protected void FireStation(string uid)
        {
            KeyedDataUpdateHandler<string> handler = StationChanged;
            if (handler != null)
            {
                handler(uid);
            }
        }

        #endregion
    }
}
