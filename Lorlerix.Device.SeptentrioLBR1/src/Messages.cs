using System;
using System.Collections.Generic;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Common part of every message decoded from the LBR1: a description, the arrival time and
    /// the bytes it was built from.
    /// </summary>
    public abstract class LBR1Message : ILBandMessage
    {
        protected LBR1Message(string description, Bytes content)
        {
            Description = description;
            Content = content ?? new Bytes();
            TimeStamp = DateTime.Now;
        }

        public string Description { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public Bytes Content { get; private set; }
        public virtual bool IsValid { get { return true; } }
    }

    /// <summary>
    /// "LBandBeam, &lt;beam&gt;": the beam the demodulator is tracking.
    /// </summary>
    public class CurrentChannel : LBR1Message, ILBandCurrentChannel
    {
        public CurrentChannel(string channel, Bytes content) : base("LBandBeam", content)
        {
            Channel = channel;
        }

        public string Channel { get; private set; }
    }

    /// <summary>
    /// The beam table: one "LBandBeams, &lt;beam&gt;, &lt;name&gt;, &lt;frequency Hz&gt;,
    /// &lt;baud&gt;, &lt;region&gt;, &lt;on|off&gt;" line a beam, ended by the prompt.
    /// </summary>
    public class Beams : LBR1Message, ILBandBeamTable
    {
        public Beams(List<BeamTableEntry> beams, Bytes content) : base("LBandBeams", content)
        {
            BeamTable = beams;
        }

        public List<BeamTableEntry> BeamTable { get; private set; }

        public bool BeamExists(string channelId)
        {
            return BeamTable.Exists(b => b.ChannelId == channelId);
        }
    }

    /// <summary>
    /// "StationList, &lt;id&gt;, ...": the stations the demodulator offers.
    /// </summary>
    public class StationListMessage : LBR1Message, ILBandStationList
    {
        private readonly List<int> idents;

        public StationListMessage(List<int> idents, Bytes content) : base("StationList", content)
        {
            this.idents = idents;
        }

        public int NmrStation { get { return idents.Count; } }
        public int Ident(int i) { return idents[i]; }
    }

    /// <summary>
    /// "StationSelect, &lt;stream&gt;, &lt;id&gt;:on|off, ...": the stations decoded into one
    /// output stream.
    /// </summary>
    public class StationAccess : LBR1Message, ILBandStationAccess
    {
        private readonly List<int> idents;
        private readonly List<bool> selected;

        public StationAccess(string streamID, List<int> idents, List<bool> selected, Bytes content) : base("StationSelect", content)
        {
            StreamID = streamID;
            this.idents = idents;
            this.selected = selected;
        }

        public string StreamID { get; private set; }
        public int NmrStation { get { return idents.Count; } }
        public int Ident(int i) { return idents[i]; }
        public bool Selected(int i) { return selected[i]; }
        public bool AllStationsSelected { get { return !selected.Contains(false); } }
        public bool NoStationsSelected { get { return !selected.Contains(true); } }
    }

    /// <summary>
    /// "LorlerixSubscription, E|D, &lt;service code&gt;, &lt;accepted code&gt;, T&lt;n&gt;, ...":
    /// whether the subscription is enabled, its codes and the RTCM message types it carries.
    /// </summary>
    public class Access : LBR1Message, ILBandAccess
    {
        public Access(bool enabled, string serviceCode, string newFormatCode, List<int> types, Bytes content) : base("LorlerixSubscription", content)
        {
            AccessEnabled = enabled;
            ServiceCode = serviceCode;
            NewFormatCode = newFormatCode;
            RTCMMessageTypes = types;
        }

        public bool AccessEnabled { get; private set; }
        public string ServiceCode { get; private set; }
        public string NewFormatCode { get; private set; }
        public List<int> RTCMMessageTypes { get; private set; }
    }

    /// <summary>
    /// "Identification, &lt;serial&gt;, &lt;firmware&gt;, &lt;bootloader&gt;, &lt;decoder&gt;".
    /// </summary>
    public class DemodInfo : LBR1Message, ILBandDemodInfo
    {
        public DemodInfo(string serial, string firmware, string bootloader, string decoder, Bytes content) : base("Identification", content)
        {
            SerialNumber = serial;
            FirmwareVersion = firmware;
            BootloaderVersion = bootloader;
            DecoderVersion = decoder;
        }

        public string SerialNumber { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string BootloaderVersion { get; private set; }
        public string DecoderVersion { get; private set; }
    }

    /// <summary>
    /// The receiver's state from the SBF blocks LBandReceiverStatus (4200), LBandTrackerStatus
    /// (4201) and LorlerixDecoderStatus (4202). Each block sets only its own fields; a copy is
    /// handed on after every block.
    /// </summary>
    public class Status : LBR1Message, ILBandStatus
    {
        public const int ReceiverStatusID = 4200;
        public const int TrackerStatusID = 4201;
        public const int DecoderStatusID = 4202;
        public static double SignalStrengthMinimum = 30;

        public Status() : base("Status", null)
        {
        }

        private Status(Status from, Bytes content) : base("Status", content)
        {
            CPULoad = from.CPULoad;
            UpTime = from.UpTime;
            NVRAMReset = from.NVRAMReset;
            SignalStrength = from.SignalStrength;
            FrameSynch = from.FrameSynch;
            SignalLock = from.SignalLock;
            AccessEnabled = from.AccessEnabled;
            GeoGatingMode = from.GeoGatingMode;
            GeoGatingStatus = from.GeoGatingStatus;
            BeamTableUpdate = from.BeamTableUpdate;
            NewStationList = from.NewStationList;
            AccessChanged = from.AccessChanged;
            MessageReceived = from.MessageReceived;
        }

        /// <summary>
        /// Takes the fields of one block; false for blocks that carry no status.
        /// </summary>
        public bool SetFrom(SBFBlock block)
        {
            switch (block.Number)
            {
                case ReceiverStatusID:
                    if (block.Length < 28) return false;
                    CPULoad = block.U1(14);
                    UpTime = (int)block.U4(16);
                    NVRAMReset = (block.U4(24) & 1u) != 0;
                    return true;
                case TrackerStatusID:
                    if (block.Length < 16) return false;
                    int count = block.U1(14);
                    int size = block.U1(15);
                    if (count < 1 || size < 20 || block.Length < 16 + size) return false;
                    // The first tracker drives signal strength and frame synch (tracker status 3).
                    SignalStrength = 0.01 * block.U2(16 + 12);
                    FrameSynch = block.U1(16 + 18) == 3;
                    return true;
                case DecoderStatusID:
                    if (block.Length < 24) return false;
                    SignalLock = block.U1(16) == 2;
                    AccessEnabled = block.U1(17) == 1;
                    int mode = block.U1(18);
                    GeoGatingMode = mode == 1 ? GeoGatingMode.Onshore : mode == 2 ? GeoGatingMode.Offshore : GeoGatingMode.Unknown;
                    switch (block.U1(19))
                    {
                        case 0x10: GeoGatingStatus = GeoGatingStatus.OnshoreBoundaryCheck; break;
                        case 0x11: GeoGatingStatus = GeoGatingStatus.OnshoreIsOnshore; break;
                        case 0x20: GeoGatingStatus = GeoGatingStatus.OffshoreBoundaryCheck; break;
                        case 0x21: GeoGatingStatus = GeoGatingStatus.OffshoreIsOffshore; break;
                        case 0xFF: GeoGatingStatus = GeoGatingStatus.PositionTooOld; break;
                        default: GeoGatingStatus = GeoGatingStatus.Disabled; break;
                    }
                    uint flags = block.U4(20);
                    BeamTableUpdate = (flags & 1u) != 0;
                    NewStationList = (flags & 2u) != 0;
                    AccessChanged = (flags & 4u) != 0;
                    MessageReceived = (flags & 8u) != 0;
                    return true;
            }
            return false;
        }

        public Status Snapshot(SBFBlock block)
        {
            return new Status(this, new Bytes(block.Data));
        }

        public int CPULoad { get; private set; }
        public int UpTime { get; private set; }
        public bool NVRAMReset { get; private set; }
        public double SignalStrength { get; private set; }
        public bool BeamTableUpdate { get; private set; }
        public bool NewStationList { get; private set; }
        public bool AccessChanged { get; private set; }
        public bool MessageReceived { get; private set; }
        public bool AccessEnabled { get; private set; }
        public bool FrameSynch { get; private set; }
        public bool SignalLock { get; private set; }
        public GeoGatingMode GeoGatingMode { get; private set; }
        public GeoGatingStatus GeoGatingStatus { get; private set; }

        /// <summary>
        /// The C/N0 of the first tracker, dB-Hz.
        /// </summary>
        public double QualityPercent { get { return SignalStrength; } }

        public string QualityDescription { get { return string.Format("SNR: {0:f1} dB/Hz", SignalStrength); } }

        public bool IsError { get { return !FrameSynch || !SignalLock; } }
        public bool IsWarning { get { return SignalStrength < SignalStrengthMinimum; } }
        public bool IsGood { get { return !IsError && !IsWarning; } }

        private List<string> Alarms
        {
            get
            {
                List<string> alarms = new List<string>();
                if (NewStationList) alarms.Add("New Station List");
                if (NVRAMReset) alarms.Add("NVRAM Reset");
                if (BeamTableUpdate) alarms.Add("Beam Table Update");
                if (AccessChanged) alarms.Add("Access Changed");
                if (MessageReceived) alarms.Add("Message Received");
                return alarms;
            }
        }

        public int NmrAlarms { get { return Alarms.Count; } }

        public string GetAlarmDescription(int i)
        {
            List<string> alarms = Alarms;
            return i >= 0 && i < alarms.Count ? alarms[i] : string.Empty;
        }
    }
}
