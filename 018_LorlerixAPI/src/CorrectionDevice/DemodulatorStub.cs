/*
 * Bridges a local demodulator and a remote peer over telegrams. Incoming telegrams that pass the
 * ID filter are decoded by their message type and turned into calls on the attached demodulator.
 * Demodulator events, the periodic status report and channel deletions go back out as telegrams.
 * The telegram device and the demodulator are attached separately through their properties, and
 * each setter moves event subscriptions and passes the object on to the module, device-direct and
 * watchdog stubs. Only an answered init request enables outgoing status, L-band and
 * channel-deleted telegrams; Cycle must be called regularly to drive the status timer and the
 * device-direct stub.
 */
namespace Lorlerix.API.CorrectionDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Diagnostics;

    using Lorlerix.API;
    using Lorlerix.API.Device;

    using IXMETRA;
    using IXMETRA.IO;

    public class DemodulatorStub
    {	
	    public const int OneID = 66;
	    public const int TwoID = 85;
        /// <summary>
        /// Static, so one interval in milliseconds is shared by every instance; Cycle compares it
        /// against Timer.AgeMS.
        /// </summary>
        public static int TelegramInterval = 5000;
        /// <summary>
        /// Timer.AgeMS of the last status telegram actually sent; it stays unchanged while sending
        /// is skipped, so each Cycle retries until a telegram goes out.
        /// </summary>
        private double lastStatusTelegramSentTime;
        /// <summary>
        /// Set only by SendInitTelegram and never cleared; gates every other outgoing telegram.
        /// </summary>
        private bool hasSentInit;

        private IDemodulatorConfig demodulator;
        private ModuleStub module;
        private DeviceDirectStub deviceDirect;
        private WatchDogStub watchDog;

        private TelegramDevice teleDevice;
        private TelegramFilter filter;

        public DemodulatorStub()
        {
            // The same filter both accepts incoming telegrams and stamps the IDs on every telegram
            // this class creates, so SetFilter changes both directions at once.
            filter = new TelegramFilter(OneID, TwoID);
            module = new ModuleStub();
            deviceDirect = new DeviceDirectStub();
            watchDog = new WatchDogStub();
            watchDog.SetFilter(OneID, 51);
            lastStatusTelegramSentTime = 0.0;
            hasSentInit = false;
        }

        public void SetFilter(int oneID, int twoID)
        {
            filter.Set(oneID, twoID);
        }

        public void Cycle()
        {
            // A negative elapsed time also triggers a send, so the timer recovers if Timer.AgeMS
            // ever reads lower than the stored time. Example: AgeMS 12000 and last send 6000 give
            // 6000, which exceeds 5000 and sends.
            double elapsed = Timer.AgeMS - lastStatusTelegramSentTime;
            if(elapsed > TelegramInterval || elapsed < 0)
                SendStatusTelegram();
            
            // Runs every cycle, whether or not a status telegram was due.
            deviceDirect.Cycle();
        }

        public TelegramDevice TelegramDevice
        {
            set { SetTeleDevice(value); }
            get { return teleDevice; }
        }

        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            // Returning on the same device avoids adding a second subscription to the same
            // handler.
            if(teleDevice == _teleDevice)
                return;
            
            // Removing with a fresh delegate works because delegates with the same target and
            // method compare equal.
            if(teleDevice != null)
                teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegramReceived);

            teleDevice = _teleDevice;

            if(teleDevice != null)
                teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);

            // Null is passed on too, so detaching the device also detaches it from all three
            // helper stubs.
            watchDog.TelegramDevice = teleDevice;
            module.TelegramDevice = teleDevice;
            deviceDirect.TelegramDevice = teleDevice;
        }

        private void HandleTelegramReceived(Telegram telegram)
        {
            if(!filter.Matches(telegram))
                return;

            // Matching telegrams are dropped while no demodulator is attached, including init
            // requests.
            if(demodulator == null)
                return;

            try
            {
                // The third header field selects the message; values with no case fall through the
                // switch and are ignored.
                RemoteDemodulatorMessageType messageID = (RemoteDemodulatorMessageType)telegram.Head.three;
                switch(messageID)
                {
                    case RemoteDemodulatorMessageType.InitRequest:
                        SendInitTelegram();
                        break;
                    case RemoteDemodulatorMessageType.RequestAccessInfo:
                        demodulator.RequestAccessInfo();
                        break;
                    case RemoteDemodulatorMessageType.RequestDemodInfo:
                        demodulator.RequestDemodInfo();
                        break;
                    case RemoteDemodulatorMessageType.RequestStatusInfo:
                        demodulator.RequestStatusInfo();
                        break;
                    case RemoteDemodulatorMessageType.StartStatusMonitor:
                        demodulator.StartStatusMonitor();
                        break;
                    case RemoteDemodulatorMessageType.StopStatusMonitor:
                        demodulator.StopStatusMonitor();
                        break;
                    case RemoteDemodulatorMessageType.StartChannelMonitorWithIndex:
                        HandleStartChannelWithIndexMonitor(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StartChannelMonitorWithChannel:
                        HandleStartChannelMonitorWithChannel(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StopChannelMonitors:
                        demodulator.StopChannelMonitors();
                        break;
                    case RemoteDemodulatorMessageType.ActiveChannelChanged:
                        HandleActiveChannelChanged(telegram);
                        break;
                    case RemoteDemodulatorMessageType.ChannelUpdated:
                        HandleChannelUpdatedTele(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StationUpdate:
                        HandleStationUpdate(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StationUpdateWithStream:
                        HandleStationUpdateWithStream(telegram);
                        break;
                }
            }
            catch(Exception exc)
            {
                // Any exception from decoding or from the demodulator is logged and swallowed, so
                // it never reaches the telegram device that raised the event.
                Trace.WriteLine(GetType().ToString() + "Caught exception processiong '" + telegram .ToString() + ": " + exc.ToString());
            }
        }

        private void HandleStationUpdate(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            StdStation station = new StdStation();
            // A false result drops the update; exceptions thrown by the reader reach the catch in
            // HandleTelegramReceived.
            bool valid = station.ReadFrom(reader);
            
            if(valid)
                demodulator.UpdateStation(station);
        }

        private void HandleStationUpdateWithStream(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            // The stream ID precedes the station in the payload, so the sender must use this
            // order.
            string streamID = reader.ReadString();
            StdStation station = new StdStation();
            bool valid = station.ReadFrom(reader);
            if(valid)
                demodulator.UpdateStationForStream(streamID, station);
        }

        private void HandleActiveChannelChanged(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            try
            {
                // Both a short payload and an exception from the setter are ignored silently.
                int newIndex = reader.ReadInt32();
                demodulator.ActiveChannelIndex = newIndex;
            }
            catch(Exception)
            {
            }
        }

        private void HandleStartChannelMonitorWithChannel(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            StdChannel channel = new StdChannel();
            try
            {
                // Only an exception aborts here; the ReadFrom result is not checked, unlike
                // HandleChannelUpdatedTele.
                channel.ReadFrom(reader);
            }
            catch(Exception)
            {
                return;
            }

            demodulator.StartChannelMonitor(channel);
        }

        private void HandleStartChannelWithIndexMonitor(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            int index;
            try
            {
                index = reader.ReadInt32();
            }
            catch(Exception)
            {
                return;
            }

            demodulator.StartChannelMonitor(index);
        }

        private void HandleChannelUpdatedTele(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            StdChannel channel = new StdChannel();
            // A false result from ReadFrom means the channel is not passed on.
            if(!channel.ReadFrom(reader))
                return;

            demodulator.UpdateChannel(channel);
        }

        /// <summary>
        /// Presizes the init telegram and must follow SendInitTelegram field for field; any new
        /// write there needs a matching term here.
        /// </summary>
        private int InitTelegramBytesRequired
        {
            get
            {
                int numBytes = 0;

                // signal, frame, access
                numBytes += 3;

                // newFormat
                numBytes += Flattenable.BytesRequired(demodulator.NewFormatCode);
			
			    // serviceCode
			    numBytes += Flattenable.BytesRequired(demodulator.ServiceCode);

                // num rtcm types
                numBytes += 4;

                // rtcm types
                numBytes += 4 * demodulator.RTCMMessageTypes.Count;

                // gate mode and status
                numBytes += 8;

                // stream list size
                numBytes += 4;

                // streamIDs
                foreach(string streamID in demodulator.StreamIDs)
                    numBytes += Flattenable.BytesRequired(streamID);

                // size of user configurable beam list
                numBytes += 4;

                // the list
                foreach(string userBeam in demodulator.UserConfigurableBeams)
                    numBytes += Flattenable.BytesRequired(userBeam);

                // Implicit conversion from the demodulator, so this is null exactly when the
                // demodulator is.
                IChannelCollection chCol = demodulator;
                // num channels plus active channel index.
                numBytes += 8;
                if(chCol != null)
                    for(int i = 0; i < chCol.ChannelCount; i++)
                    {
                        IChannel channel = chCol.GetChannel(i);
                        // Only the active channel is counted with its stations; every other one is
                        // measured as a copy with all stations removed, as it is written.
                        if(i == chCol.ActiveChannelIndex)
                            numBytes += channel.BytesRequired;
                        else
                        {
                            StdChannel reducedChannel = new StdChannel(channel);
                            // Stations are copied into a list first because removing them while
                            // enumerating AllStations itself could break the enumeration.
                            List<IStation> stations = new List<IStation>(reducedChannel.AllStations);
                            foreach(IStation station in stations)
                                reducedChannel.RemoveStation(station);

                            numBytes += reducedChannel.BytesRequired;
                        }
                    }

                return numBytes;
            }
        }

        private void SendInitTelegram()
        {
            if(teleDevice == null)
                return;

            if(demodulator == null)
                return;

            // Callers must have a device and a demodulator; both are checked above before anything
            // is built.
            Telegram msg = filter.Create((int)RemoteDemodulatorMessageType.InitInfo);
            // Capacity comes from InitTelegramBytesRequired. Example: two RTCM types add a count
            // of 4 bytes plus 8 bytes of values.
            BinaryWriter writer = msg.GetWriter(InitTelegramBytesRequired);
            // The three flags go out in the order signal, frame, access; the status telegram uses
            // the reverse order, so receivers must decode each message separately.
            writer.Write(demodulator.SignalLock);
            writer.Write(demodulator.FrameSync);
            writer.Write(demodulator.AccessEnabled);

            writer.Write(demodulator.NewFormatCode);
            writer.Write(demodulator.ServiceCode);

            writer.Write(demodulator.RTCMMessageTypes.Count);
            foreach(int rtcmMessageType in demodulator.RTCMMessageTypes)
                writer.Write(rtcmMessageType);
            
            // Both gating values are written as ints, the 8 bytes counted as gate mode and status.
            writer.Write((int)demodulator.GeoGatingMode);
            writer.Write((int)demodulator.GeoGatingStatus);

            // Times stream, beam and channel writing; the result only feeds the debug line below
            // and does not change the telegram.
            Stopwatch sw = Stopwatch.StartNew();
            writer.Write(demodulator.StreamIDs.Count);
            int elapsedMS;
            foreach(string streamID in demodulator.StreamIDs)
                writer.Write(streamID);

            writer.Write(demodulator.UserConfigurableBeams.Count);
            foreach(string beam in demodulator.UserConfigurableBeams)
                writer.Write(beam);

            IChannelCollection chCol = demodulator;
            if(chCol != null)
            {
                int numChannels = chCol.ChannelCount;
                writer.Write(numChannels);
                // Written before the channels so the receiver knows which following channel
                // carries stations.
                writer.Write(chCol.ActiveChannelIndex);

                Stopwatch channelSw = Stopwatch.StartNew();
                for(int i = 0; i < numChannels; i++)
                {
                    IChannel channel = chCol.GetChannel(i);
                    elapsedMS = channelSw.Elapsed.Milliseconds;
                    channelSw.Reset();
                    if(i == chCol.ActiveChannelIndex)
                        channel.WriteTo(writer);
                    else
                    {
                        StdChannel reducedChannel = new StdChannel(channel);
                        List<IStation> stations = new List<IStation>(reducedChannel.AllStations);
                        foreach(IStation station in stations)
                            reducedChannel.RemoveStation(station);
                        reducedChannel.WriteTo(writer);
                    }
                    elapsedMS = channelSw.Elapsed.Milliseconds;
                }

                elapsedMS = sw.Elapsed.Milliseconds;
                if(elapsedMS > 10)
                    Debug.WriteLine("Write channel took " + elapsedMS.ToString() + "ms");
            }
            else
            {
                // Without a channel collection the receiver gets zero channels and -1 as the
                // active index.
                writer.Write(0);
                writer.Write(-1);
            }

            teleDevice.SendTelegram(msg);
            // Set only after the send call returns, so a throwing send leaves status and L-band
            // telegrams disabled.
            hasSentInit = true;

            // After each init, channel 0 is monitored and all channel monitors are stopped by a
            // timer 10 seconds later.
            demodulator.StartChannelMonitor(0);
            Timer.Current.SetToFireAfter(new EventHandler(StopChannelMonitor), System.TimeSpan.FromSeconds(10.0));
        }

        private void StopChannelMonitor(System.Object sender, System.EventArgs args)
        {
            // Stops every channel monitor, not just the one on channel 0, and uses whichever
            // demodulator is attached when the timer fires.
            demodulator.StopChannelMonitors();
        }

        private void SendStatusTelegram()
        {
            if(!hasSentInit)
                return;

            if(teleDevice == null)
                return;

            if(demodulator == null)
                return;

            // Sent on the Cycle interval and only after init; carries the flags and the active
            // channel's signal-to-noise value.
            Telegram msg = filter.Create((int)RemoteDemodulatorMessageType.StatusInfo);
            OrderedBinaryWriter writer = msg.Writer;
            writer.Write(demodulator.AccessEnabled);
            writer.Write(demodulator.FrameSync);
            writer.Write(demodulator.SignalLock);
            
            if(demodulator.ActiveChannel != null)
                writer.Write(demodulator.ActiveChannel.SNRatio);
            else
                writer.Write(-1.0);

            teleDevice.SendTelegram(msg);

            // Updated only after a real send, so the skips above keep the status due on each
            // following Cycle.
            lastStatusTelegramSentTime = Timer.AgeMS;
        }

        private void SendChannelDeletedTelegram(string channelID)
        {
            if(!hasSentInit)
                return;

            // Unlike the status telegram, no demodulator check is needed because only the channel
            // ID is written.
            if(teleDevice == null)
                return;

            Telegram msg = filter.Create((int)RemoteDemodulatorMessageType.RemovedChannel);
            OrderedBinaryWriter writer = msg.Writer;
            writer.Write(channelID);
            teleDevice.SendTelegram(msg);
        }

        #region Demodulator handling.

        public IDemodulatorConfig Demodulator
        {
            set { SetDemodulator(value); }
            get { return demodulator; }
        }

        private void SetDemodulator(IDemodulatorConfig _demodulator)
        {
            if(demodulator == _demodulator)
                return;

            // The old demodulator is cast again to remove the channel-deleted handler, mirroring
            // how it was added.
            if(demodulator != null)
            {
                demodulator.LBandMessageReceived -= new LBandMessageHandler(HandleLBandMessageReceived);
                ((IChannelCollectionConfig)demodulator).ChannelDeleted -= new ChannelDeletedHandler(HandleChannelDeleted);
            }
            
            demodulator = _demodulator;

            // Clearing the demodulator returns before the helper stubs are updated, so they keep
            // the previous demodulator.
            if(demodulator == null)
                return;

            demodulator.LBandMessageReceived += new LBandMessageHandler(HandleLBandMessageReceived);
            ((IChannelCollectionConfig)demodulator).ChannelDeleted += new ChannelDeletedHandler(HandleChannelDeleted);

            module.Module = demodulator;
            deviceDirect.Device = demodulator;
            // The watchdog stub receives the device's watchdog, not the demodulator itself.
            watchDog.WatchDog = ((ICorrectionDevice)demodulator).WatchDog;
        }

        private void HandleLBandMessageReceived(object sender, ILBandMessage message)
        {
            // L-band messages produced before the peer has sent an init request are dropped, not
            // queued.
            if(!hasSentInit)
                return;

            if(teleDevice == null)
                return;

            try
            {
                ILBandAccess access = message as ILBandAccess;
                ILBandBeamInfo beamInfo = message as ILBandBeamInfo;
                ILBandBeamTable beamTable = message as ILBandBeamTable;
                ILBandCurrentChannel curChannel = message as ILBandCurrentChannel;
                ILBandDemodInfo demodInfo = message as ILBandDemodInfo;
                ILBandStationAccess stationAccess = message as ILBandStationAccess;
                ILBandStationList stationList = message as ILBandStationList;
                ILBandStatus status = message as ILBandStatus;
                // The first match in this order wins, so a message implementing several interfaces
                // is sent once, as the earliest type; messages matching none are dropped.
                if(access != null)
                    SendLBandMessageTelegram(new RemoteAccess(access), RemoteLBandMessageType.Access);
                else
                    if(beamInfo != null)
                    SendLBandMessageTelegram(new RemoteBeamInfo(beamInfo), RemoteLBandMessageType.BeamInfo);
                else
                    if(beamTable != null)
                    SendLBandMessageTelegram(new RemoteBeamTable(beamTable), RemoteLBandMessageType.BeamTable);
                else
                    if (curChannel != null)
                    SendLBandMessageTelegram(new RemoteCurrentChannel(curChannel), RemoteLBandMessageType.CurrentChannel);
                else
                    if(demodInfo != null)
                    SendLBandMessageTelegram(new RemoteDemodInfo(demodInfo), RemoteLBandMessageType.DemodInfo);
                else
                    if(stationAccess != null)
                    SendLBandMessageTelegram(new RemoteStationAccess(stationAccess), RemoteLBandMessageType.StationAccess);
                else
                    if(stationList != null)
                    SendLBandMessageTelegram(new RemoteStationList(stationList), RemoteLBandMessageType.StationList);
                else
                    if(status != null)
                    SendLBandMessageTelegram(new RemoteStatusInfo(status), RemoteLBandMessageType.StatusInfo);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// The caller has already checked teleDevice; this method relies on that and would
        /// otherwise fail in the swallowed catch.
        /// </summary>
        private void SendLBandMessageTelegram(RemoteLBandMessage message, RemoteLBandMessageType typeID)
        {
            try
            {
                Telegram msg = filter.Create((int)RemoteDemodulatorMessageType.LBandMessage);
                OrderedBinaryWriter writer = msg.Writer;
                // The sub-type goes first, so the receiver reads it before decoding the wrapped
                // message.
                writer.Write((int)typeID);
                message.WriteTo(writer);
                teleDevice.SendTelegram(msg);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Adapts the demodulator's channel-deleted event; the sending method applies the init and
        /// device checks.
        /// </summary>
        private void HandleChannelDeleted(string channelID)
        {
            SendChannelDeletedTelegram(channelID);
        }

        #endregion //Demodulator handling.
    }
}
