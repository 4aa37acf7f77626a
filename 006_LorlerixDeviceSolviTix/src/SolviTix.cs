/*
 * Drives a two-channel HF/MF correction receiver through NMEA-style text commands and decodes its
 * $PDAS, $CRMSK and $CRMSS replies into the two StdChannel entries in channels. Replies fill in
 * each channel's frequency, rate and band, match it to a station in the MF or HF database, keep a
 * per-band copy of it and then derive the operating mode from channel 0's band. Tuning goes out as
 * $GPMSK commands, each checked by a TuningVerifier. Each tuning step is followed by a $GPCRQ,MSK
 * query so the decoded reply confirms it. In Distance mode the nearest MF stations are chosen, and
 * the choice is rechecked on every position update. Initialised fires once, after both module
 * versions and both channel bands are known.
 */
using System;
using System.Collections.Generic;
using IXMETRA.AppDefn;
using IXMETRA.AppDefn.IO;
using IXMETRA.Coord;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using IChannel = Lorlerix.API.CorrectionDevice.IChannel;

namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Controller for the Norvevo HF/MF box
    /// </summary>
    public class SolviTix : StationsCorrectionDeviceController
    {
        #region Fields

        /// <summary>
        /// Parser handed out by CreateParser; its binary-data event is wired in OnControllerStarted
        /// to forward RTCM bytes to filteredStream.
        /// </summary>
        StdStreamParser myParser = new StdStreamParser();
        /// <summary>
        /// Server-socket output for forwarded RTCM bytes; null until OnControllerStarted runs, so
        /// Cycle checks it before use.
        /// </summary>
        IOComponent filteredStream;

        string configC2 = "";
        string configC3 = "";

        /// <summary>
        /// Last channel settings seen in the MF band, one slot per channel index, written by
        /// SaveChannel and reused by TuneToOperatingMode when switching back from HF.
        /// </summary>
        StdChannel[] mfChannels = new StdChannel[]
            {
                new StdChannel(), new StdChannel()
            };
        /// <summary>
        /// HF counterpart of mfChannels, reused by TuneToOperatingMode when switching into HF.
        /// </summary>
        StdChannel[] hfChannels = new StdChannel[]
            {
                new StdChannel(), new StdChannel()
            };

        /// <summary>
        /// Mode last asked for by the user; operatingMode follows it unless channel 0 reports the
        /// HF band.
        /// </summary>
        string requestedMode = HFMFMode.Distance;
        string[] stationTypes = new string[] { "MF", "HF" };

        /// <summary>
        /// Set while one channel's HF station is being copied to the other channel, so a nested
        /// update does not copy it back again.
        /// </summary>
        bool recursionTrap;
        /// <summary>
        /// Flags set by the two completion checks; initialised makes sure FireInitialised runs only
        /// once.
        /// </summary>
        bool gotModuleInfo;
        bool gotChannelInfo;
        bool initialised;

        #endregion

        #region Constructor

        public SolviTix(int threadID) : base(threadID)
        {
            ControllerStarted += new DataUpdateHandler(OnControllerStarted);

            CommandQueue.Description = "HF/MF CQ";

            moduleInfo.DisplayName = "Norvevo HF/MF";
            // Channels are monitored every 5 seconds, and queued commands are resent after 2
            // seconds without completion.
            channelMonitorInterval = TimeSpan.FromSeconds(5);
            CommandQueue.ResendInterval = TimeSpan.FromSeconds(2);
        }

        #endregion

        #region StationsCorrectionDeviceController Members

        protected override IDeviceCommand PrepareModuleInfoCommand()
        {
            // The IDENT request completes only when CanStopModuleInfo sees both the bootloader and
            // firmware versions decoded.
            StdDeviceCommand result = new StdDeviceCommand("$PDAS,IDENT\r\n", CanStopModuleInfo);
            result.ExpiryAge = TimeSpan.Zero;

            return result;
        }

        protected override IDeviceCommand PrepareChannelRequestCommand()
        {
            // Asks for the mask channel settings; completion waits for CanStopChannelRequest to
            // find a known band on both channels.
            StdDeviceCommand result = new StdDeviceCommand("$GPCRQ,MSK\r\n", CanStopChannelRequest);
            result.ExpiryAge = TimeSpan.Zero;

            return result;
        }

        protected override void PrepareChannelMonitor(int channelIndex, CommandQueue queue)
        {
            // Don't request SNR or Signal Strength as they aren't supported
            queue.AddCommand(new NeverCompletesCommand("$GPCRQ,MSS\r\n"));
        }

        /// <summary>
        /// The requested mode is stored even when no command is produced, so a later
        /// DecodeOperatingMode still uses it.
        /// </summary>
        protected override IDeviceCommand PrepareOperatingModeUpdate(string newMode)
        {
            requestedMode = newMode;

            // Until both channel bands are known there is no current band to switch from, so no
            // tuning is attempted.
            if (!CanStopChannelRequest())
                return null;

            // The tuning script is dispatched here, and the returned query then reads back the
            // settings the device took.
            IDeviceCommand command = TuneToOperatingMode();

            if (command != null)
                DispatchDeviceCommand(command);

            // In addition to the tune command, request a mask channel update.
            // To keep the process simple, we'll wait until we get the
            // configuration and then subsequently update the base station
            // details.
            return MakeTuningResponse();
        }

        /// <summary>
        /// Applies new settings to one channel and, when the new reference station is in the HF
        /// database, copies that station to the other channel as well.
        /// </summary>
        protected override IDeviceCommand PrepareChannelPropertyUpdate(StdChannel original, IChannel newSettings)
        {
            // Configure the channel
            int index = (original == channels[0]) ? 0 : 1;

            // Determine whether this configuration also needs to be applied to
            // the HF channel

            StdStationInfo hf = stationsDB.GetCollection("HF");
            // The new station counts as HF when the HF collection finds its UID, rather than
            // returning its Unknown entry.
            bool applyToHFChannel = (hf.GetStationData(newSettings.ReferenceStation.UID) != hf.Unknown);

            // The current operatingMode decides how the command is built, so in Distance mode
            // newSettings are ignored and the nearest MF station is used instead.
            IDeviceCommand command = MakeChannelPropertyUpdate(index, newSettings, operatingMode);

            if (command != null)
                DispatchDeviceCommand(command);

            // Update the HF configuration if it requires

            if (applyToHFChannel && !recursionTrap)
            {
                // Set around UpdateChannel so that, if that call leads back into this method for
                // the other channel, the copying step is skipped there.
                recursionTrap = true;
                
                try
                {
                    // Picks the other channel: index 0 gives 1, and index 1 gives 0.
                    int i1 = 1 - index;
                    StdChannel hfChannel = new StdChannel(channels[i1]);
                    hfChannel.ReferenceStation = newSettings.ReferenceStation;

                    string context = String.Format("{0} to {1}", index, i1);
                
                    Log("Reflecting HF configuration to other channel", context, EventType.Debug);
                    // The station is copied onto the other channel's current settings, and that
                    // copy is what gets sent.
                    UpdateChannel(hfChannel);
                }
                finally
                {
                    recursionTrap = false;
                }
            }
            
            // In addition to the configuration command, request a mask
            // channel update. To keep the process simple, we'll wait until
            // we get the configuration and then subsequently update the
            // base station details.
            return MakeTuningResponse();
        }

        /// <summary>
        /// Update the device to reflect the operating band or reselect
        /// default station parameters (as appropriate)
        /// </summary>
        IDeviceCommand TuneToOperatingMode()
        {
            // Chooses the settings for both channels; switching band reloads the stored settings
            // of the target band, and otherwise the current channels are retuned as they stand.
            StdChannel newOne = null;
            StdChannel newTwo = null;

            // If the operating mode has changed between HF and MF then
            // wild switch the frequencies; otherwise, reselect the station
            if (requestedMode == HFMFMode.HF && operatingMode != HFMFMode.HF)
            {
                // Requesting HF while not in HF restores the last HF settings; before any HF reply
                // these are blank StdChannel instances.
                newOne = hfChannels[0];
                newTwo = hfChannels[1];
            }
            else if (requestedMode != HFMFMode.HF && operatingMode == HFMFMode.HF)
            {
                newOne = mfChannels[0];
                newTwo = mfChannels[1];
            }
            else
            {
                newOne = new StdChannel(channels[0]);
                newTwo = new StdChannel(channels[1]);
            }

            // A channel is left out of the script when no command can be built for it, for example
            // when Distance mode finds no nearby station for that index.
            CommandScript scr = new CommandScript();
            scr.Description = "HFMF tuning script";

            IDeviceCommand command = MakeChannelPropertyUpdate(0, newOne, requestedMode);

            if (command != null)
                scr.AddCommand(command);

            command = MakeChannelPropertyUpdate(1, newTwo, requestedMode);

            if (command != null)
                scr.AddCommand(command);

            return scr;
        }

        /// <summary>
        /// Builds one $GPMSK tuning command for channelIndex; returns null when there is nothing to
        /// tune. The verifier's check completes the command, and the command expires after 30
        /// seconds.
        /// </summary>
        StdDeviceCommand MakeChannelPropertyUpdate(int channelIndex, IChannel channel, string opMode)
        {
            // Construct $GPMSK

            TuningVerifier verifier;

            string message = "";

            // In Distance mode the channel argument is not used; the station comes from the MF
            // nearby list.
            if (opMode == HFMFMode.Distance)
                message = MakeDistanceChannelUpdate(channelIndex, out verifier);
            else
                message = MakeManualChannelUpdate(channelIndex,
                                                  channel,
                                                  out verifier);

            // A null message means no nearby station exists for this index, so no command is
            // produced.
            if (message == null)
                return null;

            StdDeviceCommand command = new StdDeviceCommand(message, verifier.VerifyChannel);
            command.ExpiryAge = TimeSpan.FromSeconds(30);

            return command;
        }

        /// <summary>
        /// When the reference station changes, the frequency and rate come from the station
        /// database; otherwise the frequency and rate given in newSettings are sent.
        /// </summary>
        string MakeManualChannelUpdate(int channelIndex,
                                       IChannel newSettings,
                                       out TuningVerifier verifier)
        {
            // Compares against the live channel object, which is also the one the verifier later
            // reads.
            StdChannel oldSettings = channels[channelIndex];

            if (oldSettings.ReferenceStation.UID != newSettings.ReferenceStation.UID)
            {
                return MakeStationChannelUpdate(channelIndex,
                                                newSettings.ReferenceStation.UID,
                                                out verifier);
            }
            else
            {
                verifier = new TuningVerifier(oldSettings,
                                              newSettings.Frequency,
                                              newSettings.TransmissionRate);

                // Channel numbers are 1-based in the sentence: frequency 300.5, rate 200 on index
                // 0 gives "$GPMSK,300.5,M,200,M,,1".
                return String.Format("$GPMSK,{0},M,{1},M,,{2}\r\n",
                                     newSettings.Frequency,
                                     newSettings.TransmissionRate,
                                     channelIndex + 1);
            }
        }

        /// <summary>
        /// Looks the station up in the MF collection first and falls back to HF. For an HF station,
        /// channel 0 uses Frequency1 and channel 1 uses Frequency2.
        /// </summary>
        string MakeStationChannelUpdate(int channelIndex, string uid, out TuningVerifier verifier)
        {
            // Look for the station in the configured DB
            StdStationInfo mf = stationsDB.GetCollection("MF");
            StdStation station = mf.GetStationData(uid);

            // Frequency1 is read before the MF lookup is checked, and it is replaced if the HF
            // fallback is taken.
            double frequency = station.Frequency1;

            if (station == mf.Unknown)
            {
                // Fallback to the HF DB
                StdStationInfo hf = stationsDB.GetCollection("HF");
                station = hf.GetStationData(uid);

                frequency = (channelIndex == 0) ? station.Frequency1 : station.Frequency2;
            }

            // The bitrate comes from whichever collection supplied the station, including HF's
            // Unknown entry when neither collection knows the UID.
            verifier = new TuningVerifier(channels[channelIndex], frequency, station.Bitrate);

            return String.Format("$GPMSK,{0},M,{1},M,,{2}\r\n", frequency, station.Bitrate, channelIndex + 1);
        }

        /// <summary>
        /// Channel i is tuned to the i-th nearby MF station. With one nearby station, channel 0 is
        /// tuned and channel 1 gets null.
        /// </summary>
        string MakeDistanceChannelUpdate(int channelIndex, out TuningVerifier verifier)
        {
            StdStationInfo mf = stationsDB.GetCollection("MF");
            List<string> ids = new List<string>(mf.NearbyStationIDs);

            if (ids.Count > channelIndex)
            {
                return MakeStationChannelUpdate(channelIndex, ids[channelIndex], out verifier);
            }
            else
            {
                verifier = null;
                return null;
            }
        }

        /// <summary>
        /// Sends the C2 access code as a checksummed $PDAS,DGPS,CRYPT sentence; nothing checks that
        /// the device accepted it.
        /// </summary>
        void UpdateC2Code()
        {
            // $PDAS,DGPS,CRYPT,0,C2,RID1,RID2,RID3,RID4,RID5*CS<CR><LF>
            string message = "$PDAS,DGPS,CRYPT,,1,,," + configC2;
            message += NMEAChecksum.GetChecksum(message);
            CountedCommand command = new CountedCommand(new StdDeviceCommand(message + "\r\n"), 1);

            DispatchDeviceCommand(command);
        }

        /// <summary>
        /// C3 is sent twice, with selectors 1 and 2, in one script so the two sentences stay in
        /// order.
        /// </summary>
        void UpdateC3Code()
        {
            CommandScript scr = new CommandScript();

            // $PDAS,DGPS,CRYPT,1,RID1,RID2,RID3,RID4,RID5,C3*CS<CR><LF>
            string message = "$PDAS,DGPS,CRYPT,1,,,," + configC3;
            message += NMEAChecksum.GetChecksum(message);

            StdDeviceCommand command = new StdDeviceCommand(message + "\r\n");
            scr.AddCommand(new CountedCommand(command, 1));

            // $PDAS,DGPS,CRYPT,2,RID1,RID2,RID3,RID4,RID5,C3*CS<CR><LF>
            message = "$PDAS,DGPS,CRYPT,2,,,," + configC3;
            message += NMEAChecksum.GetChecksum(message);
            command = new StdDeviceCommand(message + "\r\n");
            scr.AddCommand(new CountedCommand(command, 1));

            DispatchDeviceCommand(scr);
        }

        /// <summary>
        /// Asks for the mask settings again, wrapped with a count of 5. The $CRMSK reply refreshes
        /// the channels and the operating mode.
        /// </summary>
        IDeviceCommand MakeTuningResponse()
        {
            StdDeviceCommand sdc = new StdDeviceCommand("$GPCRQ,MSK\r\n");
            return new CountedCommand(sdc, 5);
        }

        /// <summary>
        /// Routes each reply by its header. Any exception, such as from a non-NMEA message, a short
        /// parameter list or a number that will not parse, is caught and the message is dropped.
        /// </summary>
        protected override void DecodeMessage(IMessage message, IDeviceCommand ignored)
        {
            try
            {
                StdNMEAMessage msg = (StdNMEAMessage) message;

                switch (msg.Header)
                {
                    case "PDAS":
                        DecodePDAS(msg);
                        break;
                    case "CRMSK":
                        DecodeCRMSK(msg);
                        break;
                    case "CRMSS":
                        DecodeCRMSS(msg);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        void DecodePDAS(StdNMEAMessage message)
        {
            // With no parameters there is no subcommand to switch on.
            if (message.Parameters.Count == 0)
                return;

            switch (message.Parameters[0])
            {
                case "IDENT":
                    DecodeModuleInfo(message);
                    break;
            }
        }

        void DecodeModuleInfo(StdNMEAMessage message)
        {
            // Since the bootloader does not respond to the IDENT command,
            // filter messages by module ID (2)

            if (message.Parameters[1] != "2")
                return;

            // Parameter 2 equal to "1" marks a bootloader version, and any other value marks
            // firmware. In both cases the version text is in parameter 4.
            if (message.Parameters[2] == "1")
                moduleInfo.BootloaderVersion = message.Parameters[4];
            else
                moduleInfo.FirmwareVersion = message.Parameters[4];
        }

        void DecodeCRMSK(StdNMEAMessage message)
        {
            // Parameter 5 holds the 1-based channel number, so "2" selects channels[1].
            int channelIndex = int.Parse(message.Parameters[5]) - 1;
            StdChannel channel = channels[channelIndex];

            // Only update certain fields based on whether they are present.
            // We don't want to accidentally remove data.

            if (message.Parameters[0].Length > 0)
            {
                channel.Frequency = double.Parse(message.Parameters[0]);
                // The band comes from the frequency: 1500 is classed as HF, while 300 and exactly
                // 1000 are classed as MF.
                if (channel.Frequency > 1000)
                    channel.DeviceBand(ChannelBandType.HF);
                else
                    channel.DeviceBand(ChannelBandType.MF);
            }

            if (message.Parameters[2].Length > 0)
                channel.TransmissionRate = int.Parse(message.Parameters[2]);

            // The steps run in a set order: match the station, store the per-band copy, notify
            // listeners, then recompute the mode, which reads channel 0's new band.
            UpdateStationIDs(channel);

            SaveChannel(channelIndex);

            FireChannel(channelIndex);

            DecodeOperatingMode();
        }

        /// <summary>
        /// Same flow as DecodeCRMSK, but the channel number is in parameter 4 and the band is not
        /// recomputed.
        /// </summary>
        void DecodeCRMSS(StdNMEAMessage message)
        {
            int channelIndex = int.Parse(message.Parameters[4]) - 1;
            StdChannel channel = channels[channelIndex];

            // Only update certain fields based on whether they are present.
            // We don't want to accidentally remove data.

            if (message.Parameters[0].Length > 0)
                channel.SignalStrength = double.Parse(message.Parameters[0]);

            if (message.Parameters[1].Length > 0)
                channel.SNRatio = double.Parse(message.Parameters[1]);

            if (message.Parameters[2].Length > 0)
                channel.Frequency = double.Parse(message.Parameters[2]);

            if (message.Parameters[3].Length > 0)
                channel.TransmissionRate = int.Parse(message.Parameters[3]);

            UpdateStationIDs(channel);

            SaveChannel(channelIndex);

            FireChannel(channelIndex);

            DecodeOperatingMode();
        }

        void DecodeOperatingMode()
        {
            string originalMode = operatingMode;

            // Channel 0's band decides the mode. HF forces HF mode even if MF was requested, and
            // any other band takes the requested mode.
            if (channels[0].Band == ChannelBandType.HF)
            {
                operatingMode = HFMFMode.HF;

                if (requestedMode != HFMFMode.HF)
                    Log("Mode/band mismatch", String.Format("Mode {0} requested, but channel band HF", requestedMode), EventType.Event);
            }
            else
            {
                operatingMode = requestedMode;
            }

            // Listeners are told only when the mode actually changes.
            if (originalMode != operatingMode)
                FireOperatingMode();
        }

        void SaveChannel(int channelIndex)
        {
            // Keeps the latest settings under the channel's current band, so switching band later
            // can restore them.
            if (channels[channelIndex].Band == ChannelBandType.HF)
                hfChannels[channelIndex] = new StdChannel(channels[channelIndex]);
            else
                mfChannels[channelIndex] = new StdChannel(channels[channelIndex]);
        }

        #endregion

        #region StdCorrectionDeviceController Members

        protected override IMessageParser CreateParser()
        {
            return myParser;
        }

        protected override void SetupChannelStorage()
        {
            // Two channels: 01 is the primary and the active channel, and 02 is the second. Both
            // start with stationid "unknown".
            channels.Clear();

            StdChannel one = new StdChannel();
            one.ChannelID = "01";
            one.IsPrimaryChannel = true;
            one.ChannelExtrasConfig["stationid"] = "unknown";
            one.SignalStrengthUnits = ssUnits;
            one.SNRatioUnits = snUnits;

            channels.Add(one);

            StdChannel two = new StdChannel();
            two.ChannelID = "02";
            two.ChannelExtrasConfig["stationid"] = "unknown";
            two.SignalStrengthUnits = ssUnits;
            two.SNRatioUnits = snUnits;

            channels.Add(two);
            
            activeChannel = one;             
        }

        /// <summary>
        /// Position updates cause retuning only in Distance mode.
        /// </summary>
        protected bool TrackPosition
        {
            get { return operatingMode == HFMFMode.Distance; }          
        }
        #endregion

        #region Configuration

        /// <summary>
        /// Set and update the C2 configuration
        /// </summary>
        public string ConfigC2
        {
            get { return configC2; }

            // The new code is stored, sent to the device, and only then announced through
            // AccessCodesChanged.
            set
            {
                configC2 = value;
                UpdateC2Code();
                if (AccessCodesChanged != null)
                    AccessCodesChanged();
            }
        }

        /// <summary>
        /// Set and update the C3 configuration
        /// </summary>
        public string ConfigC3
        {
            get { return configC3; }

            set
            {
                configC3 = value;
                UpdateC3Code();
                if (AccessCodesChanged != null)
                    AccessCodesChanged();
            }
        }

        #endregion
       
        #region Autodist

        /// <summary>
        /// In Distance mode with channel 0 on MF, retunes any channel whose station differs from
        /// the nearby station at its index. Channel 0 is compared with the first nearby ID, and
        /// channel 1 with the second.
        /// </summary>
        protected override void OnPositionUpdated(Geog newPosition)
        {
            if (TrackPosition && channels[0].Band == ChannelBandType.MF)
            {
                StdStationInfo dbMF = stationsDB.GetCollection("MF");
                List<string> ids = new List<string>(dbMF.NearbyStationIDs);

                CommandScript scr = new CommandScript();
               
                IDeviceCommand commandOne = null;
                IDeviceCommand commandTwo = null;

                // A channel is only checked when the MF database lists a nearby station for its
                // position in the list.
                if (ids.Count > 0 && ids[0] != channels[0].ReferenceStation.UID)
                {
                    // The channel is passed as its own new settings, since in Distance mode the
                    // station comes from the nearby list. That call sends the $GPMSK itself and
                    // returns a channel query, which the script then collects.
                    commandOne = PrepareChannelPropertyUpdate(channels[0], channels[0]);
                }

                if (ids.Count > 1 && ids[1] != channels[1].ReferenceStation.UID)
                {
                    commandTwo = PrepareChannelPropertyUpdate(channels[1], channels[1]);
                }

                if (commandOne != null)
                    scr.AddCommand(commandOne);

                if (commandTwo != null)
                    scr.AddCommand(commandTwo);

                // don't create tuning response if there are not commands to implement

                if (scr.Count > 0)
                {
                    // A final tuning query is sent only when at least one channel was retuned.
                    DispatchDeviceCommand(scr);
                    DispatchDeviceCommand(MakeTuningResponse());
                }
            }
        }

        #endregion

        #region OnControllerStarted

        void OnControllerStarted()
        {
            // set up the streams
            filteredStream = new IOComponent(ThreadID);
            
            StandardParam param = new StandardParam();
            // RTCM bytes taken out of the receiver stream are served on the primary data port.
            param.SetServerSocket(connectivity.PrimaryDataPort);
            filteredStream.Param = param;
            
            // set up data event handler
            myParser.BinaryDataReceived += new StdStreamParser.BinaryDataHandler(myParser_RTCMDataReceived);

            // Request that updates to the signal strength and
            // SNR information be suppressed
            NeverCompletesCommand nc = new NeverCompletesCommand("$GPCRQ,MSS\r\n");
            // Sends the MSS request no more often than every 15 seconds.
            MinimumIntervalCommand mc = new MinimumIntervalCommand(TimeSpan.FromSeconds(15), nc);
            DispatchDeviceCommand(mc);
        }
        #endregion

        #region IStreamController Overrides

        public override void Cycle()
        {
            // The base cycle runs first, then the forwarding stream once it exists.
            base.Cycle();

            if (filteredStream != null)
                filteredStream.Cycle();
        }
        #endregion

        #region Access code events

        /// <summary>
        /// Get/set the AC configuration changed event
        /// </summary>
        public event DataUpdateHandler AccessCodesChanged;

        #endregion

        #region IStdCorrectionDeviceController extension

        protected override ICollection<string> SupportedStationTypes
        {
            get { return stationTypes; }
        }

        #endregion

        #region Initialisation handling

        /// <summary>
        /// Check if module info is populated and if channel data received?
        /// </summary>
        protected bool CanStopModuleInfo()
        {
            // Both version strings must be non-empty; whichever completion check sees both
            // conditions first fires the initialised event.
            gotModuleInfo = (BootloaderVersion.Length > 0) && (FirmwareVersion.Length > 0);

            if (!initialised && gotChannelInfo && gotModuleInfo)
            {
                initialised = true;
                FireInitialised();
            }

            return gotModuleInfo;
        }

        /// <summary>
        /// Check if channel data populated and if module info received?
        /// </summary>
        protected bool CanStopChannelRequest()
        {
            // Both channels need a decoded band before channel data counts as received.
            gotChannelInfo = (channels[0].Band != ChannelBandType.Unknown && channels[1].Band != ChannelBandType.Unknown);

            if (!initialised && gotChannelInfo && gotModuleInfo)
            {
                initialised = true;
                FireInitialised();
            }

            return gotChannelInfo;
        }

        #endregion

        #region StationIDs handling

        /// <summary>
        /// Update the station IDs for both channels
        /// </summary>
        void UpdateStationIDs(StdChannel channel)
        {
            // Looks in the collection for the channel's band, where any band other than MF goes to
            // HF. One match is taken as is, several are narrowed by FindNearest, and none gives
            // Unknown.
            StdStationInfo db = stationsDB.GetCollection(channel.Band == ChannelBandType.MF ? "MF" : "HF");

            List<StdStation> matches = db.Find(channel.Frequency, channel.TransmissionRate);
            StdStation newRefStat = db.Unknown;

            if (matches.Count == 1)
            {
                newRefStat = matches[0];
            }
            else if (matches.Count > 1)
            {
                newRefStat = db.FindNearest(matches);
            }

            // The previous station is deselected only when the match changed. The new one is
            // always marked selected and stored back.
            if (newRefStat.UID != channel.ReferenceStation.UID)
            {
                ((StdStation)channel.ReferenceStation).Selected = false;
                db.UpdateStation(channel.ReferenceStation);
            }

            newRefStat.Selected = true;
            db.UpdateStation(newRefStat);

            channel.ReferenceStation = newRefStat;
        }
        #endregion

        #region $GPRTCM parser & handler

        /// <summary>
        /// Hands binary data from the parser straight to the server socket.
        /// </summary>
        void myParser_RTCMDataReceived(Bytes rtcmBytes)
        {
            filteredStream.SendBytes(rtcmBytes);
        }

        #endregion

    }
}
