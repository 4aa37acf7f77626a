/*
 * Drives a single-channel MF beacon receiver over NMEA-style sentences. Tuning and mode commands
 * are dispatched with completion tests that read the state decoded from CRMSK replies.
 * DecodeMessage sends CRMSK and CRMSS replies into channels[0] and the operating mode, and fires
 * channel and mode events only on change. Distance mode is a manual tune to the first nearby MF
 * station, kept current by OnPositionUpdated as the position moves. Initialisation completes
 * through the channel request command, whose completion test fires Initialised after the first
 * CRMSK. requestedMode, reportedFlag and distanceTarget carry state between the command and decode
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IXMETRA.AppDefn.IO;
using IXMETRA.Coord;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.Commands;
using IChannel = Lorlerix.API.CorrectionDevice.IChannel;
using IMessage = Lorlerix.API.Device.IMessage;

namespace Lorlerix.Device.HemisphereSBX4
{
    /// <summary>
    /// Controller for the Hemisphere SBX-4 MF (IALA beacon) receiver. It is tuned with $GPMSK
    /// and read back with the $GPCRQ,MSK and $GPCRQ,MSS queries, whose CRMSK and CRMSS replies
    /// give the frequency, the bit rate, the automatic/manual flag and the signal of its one
    /// channel.
    /// </summary>
    public class HemisphereSBX4 : StationsCorrectionDeviceController
    {
        #region Fields

        /// <summary>
        /// CreateParser returns this same instance every time.
        /// </summary>
        StdStreamParser myParser = new StdStreamParser();

        /// <summary>
        /// Both stay null unless StartGGAInput is called, and Cycle checks for that.
        /// </summary>
        IOComponent ggaInput;
        NMEAParser ggaParser;

        /// <summary>
        /// The mode last asked for; it tells AUTODIST from MANUAL, which the receiver reports
        /// alike.
        /// </summary>
        string requestedMode = "";
        /// <summary>
        /// Only MF stations are offered to the station database logic.
        /// </summary>
        string[] stationTypes = new string[] { StdStationDatabase.MF };

        /// <summary>
        /// The A/M flag of the last CRMSK reply, empty until one arrives.
        /// </summary>
        string reportedFlag = "";
        /// <summary>
        /// The UID of the station chosen by the last MakeDistanceTune, so a position update does
        /// not send the same target again while the tune is pending.
        /// </summary>
        string distanceTarget;
        /// <summary>
        /// Set by the first CRMSK and never cleared. It ends the channel request and triggers
        /// Initialised.
        /// </summary>
        bool gotChannelInfo;
        /// <summary>
        /// Makes CanStopChannelRequest fire Initialised only once.
        /// </summary>
        bool initialised;

        #endregion

        #region Constructor

        public HemisphereSBX4(int threadID) : base(threadID)
        {
            // The signal query starts only once the controller has started.
            ControllerStarted += new DataUpdateHandler(OnControllerStarted);

            CommandQueue.Description = "SBX-4 CQ";

            moduleInfo.DisplayName = "Hemisphere SBX-4";
            // The channel monitor runs every 5 seconds, and the command queue's resend interval is
            // 2 seconds.
            channelMonitorInterval = TimeSpan.FromSeconds(5);
            CommandQueue.ResendInterval = TimeSpan.FromSeconds(2);
        }

        #endregion

        #region StationsCorrectionDeviceController Members

        protected override IDeviceCommand PrepareModuleInfoCommand()
        {
            // The beacon sentences carry no module details.
            return null;
        }

        protected override IDeviceCommand PrepareChannelRequestCommand()
        {
            // The MSK query completes only when CanStopChannelRequest returns true, which means
            // once any CRMSK has been decoded.
            StdDeviceCommand result = new StdDeviceCommand("$GPCRQ,MSK\r\n", CanStopChannelRequest);
            result.ExpiryAge = TimeSpan.Zero;

            return result;
        }

        protected override void PrepareChannelMonitor(int channelIndex, CommandQueue queue)
        {
            // The monitor gets a signal query with no completion test of its own.
            queue.AddCommand(new NeverCompletesCommand("$GPCRQ,MSS\r\n"));
        }

        protected override IDeviceCommand PrepareOperatingModeUpdate(string newMode)
        {
            StdDeviceCommand command = null;

            // Automatic completes once a CRMSK reports flag A. Manual retunes to the current
            // frequency and rate and completes on flag M.
            if (newMode == SBX4Mode.Automatic)
            {
                command = new StdDeviceCommand("$GPMSK,,A,,A\r\n", () => reportedFlag == "A");
            }
            else if (newMode == SBX4Mode.Manual)
            {
                // Manual on the channel the receiver is on now.
                command = new StdDeviceCommand(MakeManualTune(channels[0].Frequency, channels[0].TransmissionRate), () => reportedFlag == "M");
            }
            else if (newMode == SBX4Mode.Distance)
            {
                command = MakeDistanceTune();
            }

            // An unknown mode, or Distance with no nearby station, logs a warning and leaves the
            // mode unchanged.
            if (command == null)
            {
                Log("Operating mode not set", newMode, EventType.Warning);
                return null;
            }

            command.ExpiryAge = TimeSpan.FromSeconds(30);
            DispatchDeviceCommand(command);

            // The mode reads back at once; the receiver's next reports confirm or correct it.
            requestedMode = newMode;
            SetOperatingMode(newMode);

            return MakeTuningResponse();
        }

        protected override IDeviceCommand PrepareChannelPropertyUpdate(StdChannel original, IChannel newSettings)
        {
            // For example, a request for 283.5 at 100 completes once a CRMSK reports 283.5 and
            // 100. This path leaves requestedMode unchanged.
            double frequency = newSettings.Frequency;
            int rate = newSettings.TransmissionRate;

            StdDeviceCommand command = new StdDeviceCommand(MakeManualTune(frequency, rate), () => IsTunedTo(frequency, rate));
            // The command is discarded after 30 seconds if the receiver never reports the expected
            // frequency and rate.
            command.ExpiryAge = TimeSpan.FromSeconds(30);
            DispatchDeviceCommand(command);

            return MakeTuningResponse();
        }

        /// <summary>
        /// Example output: "$GPMSK,283.5,M,100,M".
        /// </summary>
        string MakeManualTune(double frequency, int rate)
        {
            // With one decimal and invariant culture, 290 at 200 bps gives "$GPMSK,290.0,M,200,M".
            return String.Format(CultureInfo.InvariantCulture, "$GPMSK,{0:0.0},M,{1},M\r\n", frequency, rate);
        }

        /// <summary>
        /// Manual tune to the nearest MF station; null when the position has given none.
        /// </summary>
        StdDeviceCommand MakeDistanceTune()
        {
            StdStationInfo mf = stationsDB.GetCollection(StdStationDatabase.MF);
            // The first nearby ID is used, and an empty list yields null.
            List<string> ids = new List<string>(mf.NearbyStationIDs);

            if (ids.Count == 0)
            {
                return null;
            }

            StdStation station = mf.GetStationData(ids[0]);
            double frequency = station.Frequency1;
            int rate = station.Bitrate;
            // The target is recorded when the command is built, before it is dispatched.
            distanceTarget = station.UID;

            StdDeviceCommand command = new StdDeviceCommand(MakeManualTune(frequency, rate), () => IsTunedTo(frequency, rate));
            command.ExpiryAge = TimeSpan.FromSeconds(30);
            return command;
        }

        bool IsTunedTo(double frequency, int rate)
        {
            // The frequency must match within 0.05 and the rate exactly. For example, 283.46
            // against 283.5 differs by 0.04 and counts as tuned, but 283.4 does not.
            return Math.Abs(channels[0].Frequency - frequency) < 0.05 && channels[0].TransmissionRate == rate;
        }

        IDeviceCommand MakeTuningResponse()
        {
            // The settings are read back a few times, so the tuning results reach the channel.
            return new CountedCommand(new StdDeviceCommand("$GPCRQ,MSK\r\n"), 5);
        }

        protected override void DecodeMessage(IMessage message, IDeviceCommand ignored)
        {
            try
            {
                // A reply that is cut short or holds no number is dropped.
                StdNMEAMessage msg = message as StdNMEAMessage;

                if (msg == null)
                    return;

                // Headers other than CRMSK and CRMSS are ignored. A missing field or a bad number
                // throws inside the decoders and is swallowed, which leaves the earlier updates of
                // that reply in place.
                switch (msg.Header)
                {
                    case "CRMSK":
                        DecodeCRMSK(msg);
                        break;
                    case "CRMSS":
                        DecodeCRMSS(msg);
                        break;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// $CRMSK,frequency,A/M,bit rate,A/M
        /// </summary>
        void DecodeCRMSK(StdNMEAMessage message)
        {
            // Fields are frequency at 0, flag at 1 and rate at 2, and empty fields keep the old
            // values. The station is re-matched on every reply, and the channel event fires before
            // the mode is decoded.
            StdChannel channel = channels[0];
            bool changed = false;

            // Only update the fields that are present.
            if (message.Parameters[0].Length > 0)
                changed |= SetFrequency(channel, ParseDouble(message.Parameters[0]));

            if (message.Parameters[2].Length > 0)
                changed |= SetRate(channel, int.Parse(message.Parameters[2], CultureInfo.InvariantCulture));

            changed |= UpdateStationID(channel);
            // Any CRMSK counts as channel information, even with empty fields.
            gotChannelInfo = true;

            if (changed)
                FireChannel(0);

            DecodeOperatingMode(message.Parameters[1]);
        }

        /// <summary>
        /// $CRMSS,signal strength,SNR,frequency,bit rate
        /// </summary>
        void DecodeCRMSS(StdNMEAMessage message)
        {
            StdChannel channel = channels[0];
            bool changed = false;

            double value;

            // Signal strength and SNR are parsed into value and compared in one step, so a
            // repeated reading does not fire the channel event.
            if (message.Parameters[0].Length > 0 && channel.SignalStrength != (value = ParseDouble(message.Parameters[0])))
            {
                channel.SignalStrength = value;
                changed = true;
            }

            if (message.Parameters[1].Length > 0 && channel.SNRatio != (value = ParseDouble(message.Parameters[1])))
            {
                channel.SNRatio = value;
                changed = true;
            }

            // Frequency and rate are optional in CRMSS, so both are guarded by Count. Fields 0 and
            // 1 are indexed directly, and a shorter reply is dropped by DecodeMessage.
            if (message.Parameters.Count > 2 && message.Parameters[2].Length > 0)
                changed |= SetFrequency(channel, ParseDouble(message.Parameters[2]));

            if (message.Parameters.Count > 3 && message.Parameters[3].Length > 0)
                changed |= SetRate(channel, int.Parse(message.Parameters[3], CultureInfo.InvariantCulture));

            changed |= UpdateStationID(channel);

            if (changed)
                FireChannel(0);
        }

        static double ParseDouble(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        static bool SetFrequency(StdChannel channel, double frequency)
        {
            // The comparison is exact, so any numeric difference counts as a change.
            if (channel.Frequency == frequency)
                return false;

            channel.Frequency = frequency;
            return true;
        }

        static bool SetRate(StdChannel channel, int rate)
        {
            if (channel.TransmissionRate == rate)
                return false;

            channel.TransmissionRate = rate;
            return true;
        }

        void DecodeOperatingMode(string flag)
        {
            string mode;

            // Any flag other than A or M leaves reportedFlag and the mode untouched. M keeps
            // Distance only while Distance was the last requested mode.
            if (flag == "A")
                mode = SBX4Mode.Automatic;
            else if (flag == "M")
                mode = (requestedMode == SBX4Mode.Distance) ? SBX4Mode.Distance : SBX4Mode.Manual;
            else
                return;

            reportedFlag = flag;
            // A reported A overwrites a requested Distance, so distance following stops once the
            // receiver reports automatic.
            requestedMode = mode;
            SetOperatingMode(mode);
        }

        void SetOperatingMode(string mode)
        {
            // The mode event fires only when the mode really changes.
            if (operatingMode == mode)
                return;

            operatingMode = mode;
            FireOperatingMode();
        }

        #endregion

        #region StdCorrectionDeviceController Members

        protected override IMessageParser CreateParser()
        {
            return myParser;
        }

        /// <summary>
        /// There is one primary MF channel with ID "01", and it also becomes the active channel.
        /// All decoding writes to channels[0].
        /// </summary>
        protected override void SetupChannelStorage()
        {
            channels.Clear();

            StdChannel one = new StdChannel();
            one.ChannelID = "01";
            one.IsPrimaryChannel = true;
            one.DeviceBand(ChannelBandType.MF);
            one.SignalStrengthUnits = ssUnits;
            one.SNRatioUnits = snUnits;

            channels.Add(one);

            activeChannel = one;
        }

        protected override ICollection<string> SupportedStationTypes
        {
            get { return stationTypes; }
        }

        #endregion

        #region Position input

        /// <summary>
        /// Feeds the GGA sentences read from host:port to UpdatePosition.
        /// </summary>
        public void StartGGAInput(string host, int port)
        {
            ggaParser = new NMEAParser();
            ggaParser.MessageDecoded += OnGGA;

            ggaInput = new IOComponent(ThreadID);
            // The socket input runs on this controller's thread ID and is cycled in Cycle.
            ggaInput.Param = new StandardParam(StandardParam.IOType.ClientSocket, host, port);
            ggaInput.Receive += new BytesHandler(ggaParser.Parse);
        }

        void OnGGA(IXMETRA.IO.NMEA.IMessage message)
        {
            GGAMessage gga = message as GGAMessage;
            if (gga != null && gga.HasPosition)
                UpdatePosition(new Geog(gga.TheLatitude, gga.TheLongitude, gga.HasHeight ? gga.TheHeight : 0.0));
        }

        protected override void OnPositionUpdated(Geog newPosition)
        {
            // Distance mode follows the nearest station; the same target is not asked twice.
            if (operatingMode != SBX4Mode.Distance)
                return;

            List<string> ids = new List<string>(stationsDB.GetCollection(StdStationDatabase.MF).NearbyStationIDs);

            if (ids.Count == 0 || ids[0] == channels[0].ReferenceStation.UID || ids[0] == distanceTarget)
                return;

            DispatchDeviceCommand(MakeDistanceTune());
            DispatchDeviceCommand(MakeTuningResponse());
        }

        #endregion

        #region OnControllerStarted

        void OnControllerStarted()
        {
            // The signal is read back for as long as the controller runs.
            DispatchDeviceCommand(new NeverCompletesCommand("$GPCRQ,MSS\r\n"));
        }

        #endregion

        #region IStreamController Overrides

        public override void Cycle()
        {
            // The base cycle runs first, then any GGA input.
            base.Cycle();

            if (ggaInput != null)
                ggaInput.Cycle();
        }

        #endregion

        #region Initialisation handling

        /// <summary>
        /// Initialised fires once, at the first channel report.
        /// </summary>
        protected bool CanStopChannelRequest()
        {
            // This runs as the MSK query's completion test. It fires Initialised once and keeps
            // returning true after the first CRMSK.
            if (!initialised && gotChannelInfo)
            {
                initialised = true;
                FireInitialised();
            }

            return gotChannelInfo;
        }

        #endregion

        #region StationIDs handling

        /// <summary>
        /// Names the MF station on the channel's frequency and bit rate; true when it changed.
        /// </summary>
        bool UpdateStationID(StdChannel channel)
        {
            StdStationInfo db = stationsDB.GetCollection(StdStationDatabase.MF);

            // With no match the reference becomes db.Unknown. With one match it is that station,
            // and with several it is the nearest by FindNearest.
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

            // An unchanged UID returns false without touching the database.
            if (newRefStat.UID == channel.ReferenceStation.UID)
                return false;

            ((StdStation)channel.ReferenceStation).Selected = false;
            // The old station is deselected and stored before the new one is selected and stored.
            db.UpdateStation(channel.ReferenceStation);

            newRefStat.Selected = true;
            db.UpdateStation(newRefStat);

            channel.ReferenceStation = newRefStat;
            return true;
        }

        #endregion
    }
}
