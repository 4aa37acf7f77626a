/*
 * Links one correction device to one telegram device and keeps both wirings current. Replacing
 * either one through its property moves the event handlers, passes the link or device on to the
 * module, direct and watchdog stubs, and clears hasSentInit. After that, change events and status
 * telegrams are dropped until the remote side sends an init request and SendInit has answered it.
 * The owner must call Cycle regularly, because status telegrams and the direct stub's work are
 * driven only from there.
 */
using System;
using System.Diagnostics;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Serves a correction device over telegrams (66/'C'): channels, the active channel, the
    /// operating mode and station changes go to the remote side once it has asked for its init
    /// data, and the remote side's requests are applied to the device. Module details, raw
    /// messages and the watchdog go through their own stubs on the same link.
    /// </summary>
    public class CorrectionDeviceStub
    {
        /// <summary>
        /// Default header IDs for the filter; they apply until SetFilter replaces them.
        /// </summary>
        public const int OneID = (int)RemoteDeviceType.Lband;
        public const int TwoID = (int)RemoteDevice.CorrectionDevice;

        /// <summary>
        /// Milliseconds between status telegrams.
        /// </summary>
        public static int TelegramInterval = 5000;

        private ICorrectionDeviceConfig device;
        private TelegramDevice teleDevice;
        /// <summary>
        /// Matches incoming telegrams to this stub and creates every telegram this stub sends.
        /// </summary>
        private TelegramFilter filter;
        private readonly ModuleStub module = new ModuleStub();
        private readonly DeviceDirectStub deviceDirect = new DeviceDirectStub();
        private readonly WatchDogStub watchDog = new WatchDogStub();
        /// <summary>
        /// Set only by SendInit and cleared whenever the link or the device is replaced; SendStatus
        /// and Send send nothing while it is false.
        /// </summary>
        private bool hasSentInit;
        /// <summary>
        /// Timer.AgeMS at the last status attempt, including attempts that sent nothing.
        /// </summary>
        private double lastStatusMS;

        public CorrectionDeviceStub()
        {
            filter = new TelegramFilter(OneID, TwoID);
        }

        public void SetFilter(int oneID, int twoID)
        {
            // Changes only this stub's filter; the module, direct and watchdog stubs keep their
            // own settings.
            filter.Set(oneID, twoID);
        }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                // Returning on the same link keeps the handler from being attached twice and keeps
                // the init state.
                if (teleDevice == value)
                    return;
                // Detaching first means telegrams arriving on the old link no longer reach this
                // stub.
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                // A new link has not received init data yet, so nothing goes out until the remote
                // side asks for it.
                hasSentInit = false;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
                // The sub-stubs follow the same link, including a null one.
                module.TelegramDevice = teleDevice;
                deviceDirect.TelegramDevice = teleDevice;
                watchDog.TelegramDevice = teleDevice;
            }
        }

        public ICorrectionDeviceConfig CorrectionDevice
        {
            get { return device; }
            set
            {
                if (device == value)
                    return;
                // Unsubscribing from the old device keeps its events from sending telegrams for a
                // device that is no longer served.
                if (device != null)
                {
                    device.ActiveChannelChanged -= HandleActiveChannelChanged;
                    device.ChannelChanged -= HandleChannelChanged;
                    device.ChannelDeleted -= HandleChannelDeleted;
                    device.OperatingModeChanged -= HandleOperatingModeChanged;
                    device.StationChanged -= HandleStationChanged;
                }
                device = value;
                hasSentInit = false;
                module.Module = device;
                deviceDirect.Device = device;
                // A null device also clears the watchdog stub.
                watchDog.WatchDog = device == null ? null : device.WatchDog;
                if (device != null)
                {
                    device.ActiveChannelChanged += HandleActiveChannelChanged;
                    device.ChannelChanged += HandleChannelChanged;
                    device.ChannelDeleted += HandleChannelDeleted;
                    device.OperatingModeChanged += HandleOperatingModeChanged;
                    device.StationChanged += HandleStationChanged;
                }
            }
        }

        public void Cycle()
        {
            // Example: if lastStatusMS is 1000 and AgeMS is 6500, age is 5500, which is more than
            // 5000, so a status is sent. A negative age, meaning AgeMS is now below the stored
            // value, also sends a status and restarts the interval.
            double age = Timer.AgeMS - lastStatusMS;
            if (age > TelegramInterval || age < 0)
                SendStatus();
            // The direct stub is cycled on every call, whether or not a status was due.
            deviceDirect.Cycle();
        }

        #region Requests from the remote side

        private void HandleTelegramReceived(Telegram telegram)
        {
            // Telegrams for other IDs, and any telegram that arrives while no device is set, are
            // ignored.
            if (!filter.Matches(telegram) || device == null)
                return;
            try
            {
                // The third header byte selects the request; values that match no case do nothing.
                switch ((RemoteCorrectionDeviceMessageType)telegram.Head.three)
                {
                    case RemoteCorrectionDeviceMessageType.InitRequest:
                        // This is the only path that sets hasSentInit and so turns on change and
                        // status telegrams.
                        SendInit();
                        break;
                    case RemoteCorrectionDeviceMessageType.ActiveChannelChanged:
                        // The index is passed on as read, with no range check here.
                        device.ActiveChannelIndex = telegram.Reader.ReadInt32();
                        break;
                    case RemoteCorrectionDeviceMessageType.StartChannelMonitor:
                        device.StartChannelMonitor(telegram.Reader.ReadInt32());
                        break;
                    case RemoteCorrectionDeviceMessageType.StartChannelMonitorWithChannel:
                        {
                            StdChannel channel = new StdChannel();
                            // The channel is applied only when ReadFrom reports that it read
                            // successfully.
                            if (channel.ReadFrom(telegram.Reader))
                                device.StartChannelMonitor(channel);
                            break;
                        }
                    case RemoteCorrectionDeviceMessageType.StopChannelMonitors:
                        device.StopChannelMonitors();
                        break;
                    case RemoteCorrectionDeviceMessageType.ChannelUpdate:
                        {
                            StdChannel channel = new StdChannel();
                            if (channel.ReadFrom(telegram.Reader))
                                device.UpdateChannel(channel);
                            break;
                        }
                    case RemoteCorrectionDeviceMessageType.StationUpdate:
                        {
                            StdStation station = new StdStation();
                            if (station.ReadFrom(telegram.Reader))
                                device.UpdateStation(station);
                            break;
                        }
                    case RemoteCorrectionDeviceMessageType.StationUpdateWithStream:
                        {
                            OrderedBinaryReader reader = telegram.Reader;
                            // In this payload the stream ID comes before the station.
                            string streamID = reader.ReadString();
                            StdStation station = new StdStation();
                            if (station.ReadFrom(reader))
                                device.UpdateStationForStream(streamID, station);
                            break;
                        }
                    case RemoteCorrectionDeviceMessageType.OperationModeUpdate:
                        device.OperatingMode = telegram.Reader.ReadString();
                        break;
                }
            }
            catch (Exception exc)
            {
                // Exceptions from reading a short payload or from the device are written to Trace
                // together with the telegram and are not rethrown.
                Trace.WriteLine(GetType() + ": caught exception processing '" + telegram + "': " + exc.Message);
            }
        }

        #endregion

        #region Telegrams to the remote side

        /// <summary>
        /// Payload order: operating mode (null is sent as ""), channel count, active index, then
        /// each channel in index order.
        /// </summary>
        private void SendInit()
        {
            if (teleDevice == null || device == null)
                return;
            Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.InitData);
            OrderedBinaryWriter writer = telegram.Writer;
            writer.Write(device.OperatingMode ?? "");
            writer.Write(device.ChannelCount);
            writer.Write(device.ActiveChannelIndex);
            for (int i = 0; i < device.ChannelCount; i++)
                new StdChannel(device.GetChannel(i)).WriteTo(writer);
            writer.Close();
            teleDevice.SendTelegram(telegram);
            // Set only after the send, so an early return leaves later sends blocked.
            hasSentInit = true;
        }

        /// <summary>
        /// The active channel's signal values, which change too often for channel telegrams.
        /// </summary>
        private void SendStatus()
        {
            // The timestamp is taken before the gate, so a skipped send also waits a full interval
            // before the next try.
            lastStatusMS = Timer.AgeMS;
            if (!hasSentInit || teleDevice == null || device == null)
                return;
            IChannel active = device.ActiveChannel;
            Telegram telegram = filter.Create((int)RemoteCorrectionDeviceMessageType.StatusValueChanged);
            OrderedBinaryWriter writer = telegram.Writer;
            writer.Write(device.ActiveChannelIndex);
            // Without an active channel, strength and SNR are sent as 0.0 while the index is still
            // sent.
            writer.Write(active == null ? 0.0 : active.SignalStrength);
            writer.Write(active == null ? 0.0 : active.SNRatio);
            writer.Close();
            teleDevice.SendTelegram(telegram);
        }

        /// <summary>
        /// All change telegrams go out through here; events that come before init are dropped
        /// rather than queued, because the init data carries the state as it is at that point.
        /// </summary>
        private void Send(RemoteCorrectionDeviceMessageType type, Action<BinaryWriter> write)
        {
            if (!hasSentInit || teleDevice == null || device == null)
                return;
            Telegram telegram = filter.Create((int)type);
            OrderedBinaryWriter writer = telegram.Writer;
            write(writer);
            writer.Close();
            teleDevice.SendTelegram(telegram);
        }

        private void HandleActiveChannelChanged()
        {
            Send(RemoteCorrectionDeviceMessageType.ActiveChannelChanged, w => w.Write(device.ActiveChannelIndex));
        }

        private void HandleChannelChanged(int index)
        {
            // Indexes outside 0 to ChannelCount-1 send nothing.
            if (index < 0 || index >= device.ChannelCount)
                return;
            Send(RemoteCorrectionDeviceMessageType.ChannelChanged, w =>
            {
                w.Write(index);
                new StdChannel(device.GetChannel(index)).WriteTo(w);
            });
        }

        private void HandleChannelDeleted(string channelID)
        {
            Send(RemoteCorrectionDeviceMessageType.ChannelDeleted, w => w.Write(channelID ?? ""));
        }

        private void HandleOperatingModeChanged()
        {
            Send(RemoteCorrectionDeviceMessageType.OperatingModeChanged, w => w.Write(device.OperatingMode ?? ""));
        }

        private void HandleStationChanged(string uid)
        {
            // An unknown uid sends nothing. The telegram type is the same StationUpdate that
            // requests use in the other direction.
            IStation station = device.GetStation(uid);
            if (station == null)
                return;
            Send(RemoteCorrectionDeviceMessageType.StationUpdate, w => new StdStation(station).WriteTo(w));
        }

        #endregion
    }
}
