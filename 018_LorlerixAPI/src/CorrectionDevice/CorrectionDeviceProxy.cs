/*
 * Keeps a local copy of a remote correction device's channels, active channel and operating mode,
 * built from telegrams that pass a TelegramFilter. Cycle is called repeatedly and sends an init
 * request at most every InitRequestInterval ms until an InitData telegram fills the copy. Only
 * after that are change telegrams applied, each raising its own event. Setters and Update methods
 * never change the copy directly: they send a request telegram, and the value changes only when a
 * matching change telegram comes back. Module, direct-message and watchdog features are handed to
 * three helper proxies that share the same TelegramDevice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Mirrors a correction device served by a CorrectionDeviceStub. Cycle asks for the init
    /// data until it arrives; after that the stub pushes every change. Changes made here are sent
    /// as requests and show once the device has applied them.
    /// </summary>
    public class CorrectionDeviceProxy : ICorrectionDeviceConfig
    {
        /// <summary>
        /// Milliseconds between init requests while not initialised, compared with differences of
        /// Timer.AgeMS.
        /// </summary>
        public const int InitRequestInterval = 2000;

        public event EventHandler Initialised;
        public event DataUpdateHandler ActiveChannelChanged;
        public event IndexedDataUpdateHandler ChannelChanged;
        public event ChannelDeletedHandler ChannelDeleted;
        public event DataUpdateHandler OperatingModeChanged;
        public event KeyedDataUpdateHandler<string> StationChanged;

        private TelegramDevice teleDevice;
        private TelegramFilter filter;
        private readonly ModuleProxy module = new ModuleProxy();
        private readonly DeviceDirectProxy deviceDirect = new DeviceDirectProxy();
        private readonly WatchDogProxy watchDog = new WatchDogProxy();
        private List<StdChannel> channels = new List<StdChannel>();
        private int activeIndex = -1;
        private string operatingMode = "";
        private bool isInit;
        /// <summary>
        /// Starts at negative infinity so that on the first Cycle the age is positive infinity and
        /// a request goes out at once.
        /// </summary>
        private double lastInitRequestMS = double.NegativeInfinity;

        public CorrectionDeviceProxy()
        {
            // Both the telegrams accepted and those created by Request use these two ids;
            // SetFilter replaces both.
            filter = new TelegramFilter(CorrectionDeviceStub.OneID, CorrectionDeviceStub.TwoID);
        }

        public void SetFilter(int oneID, int twoID)
        {
            filter.Set(oneID, twoID);
        }

        public bool IsInitialised
        {
            get { return isInit; }
        }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                if (teleDevice == value)
                    return;
                // The old device is unsubscribed so its telegrams no longer reach this proxy.
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                // Initialisation starts over, but the old channels stay readable until new
                // InitData replaces them. lastInitRequestMS is kept, so the first request to the
                // new device can wait up to InitRequestInterval.
                isInit = false;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
                // The helper proxies follow the same device, null included.
                module.TelegramDevice = teleDevice;
                deviceDirect.TelegramDevice = teleDevice;
                watchDog.TelegramDevice = teleDevice;
            }
        }

        public void Cycle(object sender, EventArgs args)
        {
            if (teleDevice != null && teleDevice.IsOpen)
            {
                if (!isInit)
                {
                    double age = Timer.AgeMS - lastInitRequestMS;
                    // A negative age also sends a request. Example: stored 5000 and now 6500 gives
                    // 1500, so no request; now 7100 gives 2100, so a request is sent.
                    if (age > InitRequestInterval || age < 0)
                    {
                        Request(RemoteCorrectionDeviceMessageType.InitRequest, null);
                        lastInitRequestMS = Timer.AgeMS;
                    }
                }
            }
            else
            {
                // Without an open device the mirror counts as not initialised, so reopening
                // triggers a fresh init request.
                isInit = false;
            }
            // The helpers are cycled on every call, whatever the device state.
            module.Cycle(sender, args);
            watchDog.Cycle(sender, args);
            deviceDirect.Cycle();
        }

        #region Telegrams from the stub

        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
                return;
            RemoteCorrectionDeviceMessageType type = (RemoteCorrectionDeviceMessageType)telegram.Head.three;
            // Until InitData arrives, all other types are ignored, so change telegrams are only
            // ever applied on top of a full channel list.
            if (type != RemoteCorrectionDeviceMessageType.InitData && !isInit)
                return;
            try
            {
                OrderedBinaryReader reader = telegram.Reader;
                switch (type)
                {
                    case RemoteCorrectionDeviceMessageType.InitData:
                        HandleInitData(reader);
                        break;
                    case RemoteCorrectionDeviceMessageType.StatusValueChanged:
                        HandleStatus(reader);
                        break;
                    case RemoteCorrectionDeviceMessageType.ActiveChannelChanged:
                        // Stored without a range check; ActiveStdChannel yields null for an
                        // out-of-range value.
                        activeIndex = reader.ReadInt32();
                        Fire(ActiveChannelChanged);
                        break;
                    case RemoteCorrectionDeviceMessageType.ChannelChanged:
                        HandleChannelChanged(reader);
                        break;
                    case RemoteCorrectionDeviceMessageType.ChannelDeleted:
                        HandleChannelDeleted(reader.ReadString());
                        break;
                    case RemoteCorrectionDeviceMessageType.OperatingModeChanged:
                        operatingMode = reader.ReadString();
                        Fire(OperatingModeChanged);
                        break;
                    case RemoteCorrectionDeviceMessageType.StationUpdate:
                        HandleStationUpdate(reader);
                        break;
                }
            }
            catch (Exception)
            {
                // an inconsistent telegram is dropped
            }
        }

        private void HandleInitData(BinaryReader reader)
        {
            // Fields are read in the order mode, count, active index, then the channels.
            string mode = reader.ReadString();
            int count = reader.ReadInt32();
            int active = reader.ReadInt32();
            List<StdChannel> newChannels = new List<StdChannel>();
            for (int i = 0; i < count; i++)
            {
                StdChannel channel = new StdChannel();
                // A channel that fails to read aborts the whole update: nothing is assigned,
                // isInit stays false and Cycle keeps asking.
                if (!channel.ReadFrom(reader))
                    return;
                newChannels.Add(channel);
            }
            // State is assigned only after every channel was read, so listeners never see a
            // half-filled list.
            operatingMode = mode;
            channels = newChannels;
            activeIndex = active;
            isInit = true;

            // Initialised fires first, then the mode, the active channel and one ChannelChanged
            // per index from 0 upward.
            EventHandler handler = Initialised;
            if (handler != null)
                handler(this, EventArgs.Empty);
            Fire(OperatingModeChanged);
            Fire(ActiveChannelChanged);
            for (int i = 0; i < channels.Count; i++)
                FireChannel(i);
        }

        private void HandleStatus(BinaryReader reader)
        {
            int index = reader.ReadInt32();
            double signalStrength = reader.ReadDouble();
            double snRatio = reader.ReadDouble();
            // An index outside the list drops the update.
            if (index < 0 || index >= channels.Count)
                return;
            StdChannel channel = channels[index];
            // Listeners hear only of a real change; equal strength and ratio fire nothing.
            if (channel.SignalStrength == signalStrength && channel.SNRatio == snRatio)
                return;
            channel.SignalStrength = signalStrength;
            channel.SNRatio = snRatio;
            FireChannel(index);
        }

        private void HandleChannelChanged(BinaryReader reader)
        {
            int index = reader.ReadInt32();
            StdChannel channel = new StdChannel();
            // The index may equal Count, which appends: with 3 channels, index 3 adds a fourth and
            // index 4 is dropped. A failed read is dropped too.
            if (!channel.ReadFrom(reader) || index < 0 || index > channels.Count)
                return;
            if (index == channels.Count)
                channels.Add(channel);
            else
                channels[index] = channel;
            FireChannel(index);
        }

        private void HandleChannelDeleted(string channelID)
        {
            int index = channels.FindIndex(c => c.ChannelID == channelID);
            if (index < 0)
                return;
            // The active channel object is taken before removal and looked up again after it, so
            // the index follows it. With active 2 in [A,B,C], deleting A gives 1; deleting C
            // itself gives -1.
            StdChannel active = ActiveStdChannel;
            channels.RemoveAt(index);
            activeIndex = active == null ? -1 : channels.IndexOf(active);
            ChannelDeletedHandler handler = ChannelDeleted;
            if (handler != null)
                handler(channelID);
        }

        private void HandleStationUpdate(BinaryReader reader)
        {
            StdStation station = new StdStation();
            if (!station.ReadFrom(reader))
                return;
            foreach (StdChannel channel in channels)
            {
                // Matching stations are updated in place with CloneFrom, so objects already
                // returned by GetChannel or GetStation show the new data.
                StdStation reference = channel.ReferenceStation as StdStation;
                if (reference != null && reference.UID == station.UID)
                    reference.CloneFrom(station);
                // Stations heard by each channel are checked as well; every place holding the UID
                // is updated.
                foreach (IStation heard in channel.AllStations)
                {
                    StdStation std = heard as StdStation;
                    if (std != null && std.UID == station.UID)
                        std.CloneFrom(station);
                }
            }
            // StationChanged fires even when no channel held the UID.
            KeyedDataUpdateHandler<string> handler = StationChanged;
            if (handler != null)
                handler(station.UID);
        }

        #endregion

        #region Requests to the stub

        private void Request(RemoteCorrectionDeviceMessageType type, Action<BinaryWriter> write)
        {
            // Without a device the request is dropped; nothing is queued for later.
            if (teleDevice == null)
                return;
            Telegram telegram = filter.Create((int)type);
            // With a null write action nothing is written after Create, as for InitRequest and
            // StopChannelMonitors.
            if (write != null)
            {
                OrderedBinaryWriter writer = telegram.Writer;
                write(writer);
                writer.Close();
            }
            teleDevice.SendTelegram(telegram);
        }

        public string OperatingMode
        {
            get { return operatingMode; }
            // The getter keeps the old mode until an OperatingModeChanged telegram arrives; null
            // is sent as an empty string.
            set { Request(RemoteCorrectionDeviceMessageType.OperationModeUpdate, w => w.Write(value ?? "")); }
        }

        public int ActiveChannelIndex
        {
            get { return activeIndex; }
            // Sent with the same ActiveChannelChanged type that HandleTelegramReceived reads;
            // activeIndex changes only when such a telegram comes back.
            set { Request(RemoteCorrectionDeviceMessageType.ActiveChannelChanged, w => w.Write(value)); }
        }

        public IChannel ActiveChannel
        {
            get { return ActiveStdChannel; }
            set
            {
                // Channels are matched by ChannelID, not by reference, so a copy of a mirrored
                // channel also works. A null or unknown channel sends nothing.
                int index = value == null ? -1 : channels.FindIndex(c => c.ChannelID == value.ChannelID);
                if (index >= 0)
                    ActiveChannelIndex = index;
            }
        }

        private StdChannel ActiveStdChannel
        {
            // Null for -1 and for any index past the end of the list.
            get { return activeIndex >= 0 && activeIndex < channels.Count ? channels[activeIndex] : null; }
        }

        public void UpdateChannel(IChannel channel)
        {
            // Any IChannel is copied into a StdChannel, whose WriteTo gives the payload.
            if (channel != null)
                Request(RemoteCorrectionDeviceMessageType.ChannelUpdate, w => new StdChannel(channel).WriteTo(w));
        }

        public void StartChannelMonitor(int channelIndex)
        {
            // The index is not checked against ChannelCount here.
            Request(RemoteCorrectionDeviceMessageType.StartChannelMonitor, w => w.Write(channelIndex));
        }

        public void StartChannelMonitor(IChannel channel)
        {
            if (channel != null)
                Request(RemoteCorrectionDeviceMessageType.StartChannelMonitorWithChannel, w => new StdChannel(channel).WriteTo(w));
        }

        public void StopChannelMonitors()
        {
            Request(RemoteCorrectionDeviceMessageType.StopChannelMonitors, null);
        }

        public void UpdateStation(IStation station)
        {
            if (station != null)
                Request(RemoteCorrectionDeviceMessageType.StationUpdate, w => new StdStation(station).WriteTo(w));
        }

        public void UpdateStationForStream(string streamID, IStation station)
        {
            if (station != null)
                Request(RemoteCorrectionDeviceMessageType.StationUpdateWithStream, w =>
                {
                    // The stream id is written before the station, with null sent as an empty
                    // string.
                    w.Write(streamID ?? "");
                    new StdStation(station).WriteTo(w);
                });
        }

        #endregion

        #region Mirrored state

        public int ChannelCount
        {
            get { return channels.Count; }
        }

        public ICollection<string> StreamIDs
        {
            // ConvertAll returns a new list on each call, so changing it does not touch the
            // mirror.
            get { return channels.ConvertAll(c => c.ChannelID); }
        }

        public IChannel GetChannel(int channelIndex)
        {
            // An index outside 0 to ChannelCount-1 throws from the list indexer.
            return channels[channelIndex];
        }

        public IStation GetStation(string uid)
        {
            foreach (StdChannel channel in channels)
            {
                // The first match wins. Each channel's reference station is checked before the
                // stations it hears, and null is returned when no channel holds the UID.
                if (channel.ReferenceStation != null && channel.ReferenceStation.UID == uid)
                    return channel.ReferenceStation;
                foreach (IStation station in channel.AllStations)
                {
                    if (station.UID == uid)
                        return station;
                }
            }
            return null;
        }

        public IWatchDog WatchDog
        {
            get { return watchDog; }
        }

        public void SendMessage(IMessage message)
        {
            deviceDirect.SendMessage(message);
        }

        public event MessageHandler MessageReceived
        {
            // Subscribers are attached to the direct-message proxy itself, so that proxy calls
            // them, not this class.
            add { deviceDirect.MessageReceived += value; }
            remove { deviceDirect.MessageReceived -= value; }
        }

        public event MessageHandler MessageSent
        {
            add { deviceDirect.MessageSent += value; }
            remove { deviceDirect.MessageSent -= value; }
        }

        public int Slot
        {
            // Slot and the identity values below come from the module proxy.
            get { return module.Slot; }
            set { module.Slot = value; }
        }

        public string DisplayName
        {
            get { return module.DisplayName; }
        }

        public event DataUpdateHandler DisplayNameChanged
        {
            add { module.DisplayNameChanged += value; }
            remove { module.DisplayNameChanged -= value; }
        }

        public string SerialNumber
        {
            get { return module.SerialNumber; }
        }

        public event DataUpdateHandler SerialNumberChanged
        {
            add { module.SerialNumberChanged += value; }
            remove { module.SerialNumberChanged -= value; }
        }

        public string FirmwareVersion
        {
            get { return module.FirmwareVersion; }
        }

        public event DataUpdateHandler FirmwareVersionChanged
        {
            add { module.FirmwareVersionChanged += value; }
            remove { module.FirmwareVersionChanged -= value; }
        }

        public string BootloaderVersion
        {
            get { return module.BootloaderVersion; }
        }

        public event DataUpdateHandler BootloaderVersionChanged
        {
            add { module.BootloaderVersionChanged += value; }
            remove { module.BootloaderVersionChanged -= value; }
        }

        public string DecoderVersion
        {
            get { return module.DecoderVersion; }
        }

        public event DataUpdateHandler DecoderVersionChanged
        {
            add { module.DecoderVersionChanged += value; }
            remove { module.DecoderVersionChanged -= value; }
        }

        #endregion

        private static void Fire(DataUpdateHandler handler)
        {
            if (handler != null)
                handler();
        }

        private void FireChannel(int index)
        {
            // The handler is copied to a local before the null check, just as passing an event to
            // Fire copies it. A handler removed in between therefore cannot lead to a call on
            // null.
            IndexedDataUpdateHandler handler = ChannelChanged;
            if (handler != null)
                handler(index);
        }
    }
}
