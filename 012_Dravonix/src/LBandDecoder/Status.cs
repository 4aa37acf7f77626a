/*
 * Fills L-band status from the SBF blocks of a Message and presents it as flags, alarms and signal
 * quality. SetFrom dispatches each block by block number to one of three parsers. Each parser
 * first zeroes its own group of fields, skips the common block header with RemoveHeader, and then
 * reads fields in a fixed order. The constructor zeroes everything and then sets frame synch, lock
 * and a signal strength equal to the minimum, so IsGood is true before any data arrives. Alarms
 * are indexed only among the flags that are set, so NmrAlarms and GetAlarmDescription must walk
 * the same flags in the same order.
 */
namespace Dravonix.LBandDecoder {
  using System;
  using System.Collections.Generic;

  using IXMETRA.IO;

  // LBandReceiverStatus
  public class Status : LBandInfo, ILBandStatus, ILBandMessage {

    /// <summary>
    /// Static and shared by all instances. It is the IsWarning threshold and also the starting
    /// strength set by the constructor. QualityDescription reports strength in dB/Hz.
    /// </summary>
    public static double SignalStrengthMinimum = 30;

    public Status()
      : base(ID, TheType) {
      Zero();
      FrameSynch = true;
      SignalLock = true;
      SignalStrength = SignalStrengthMinimum;
      }

    public void Zero() {
      ZeroLBandReceiverStatus();
      ZeroLorlerixDecoderStatus();
      ZeroLBandTrackerStatus();
      }

    // returns true if we got status from this message.
    public bool SetFrom(Message message) {
      // Queries, invalid messages and non-SBF messages give false without touching any field.
      // Timestamp and content are copied before the blocks are parsed, even if no block turns out
      // to be a status block.
      if (message.IsValid == false || message.IsQuery) {
        return false;
      }
      if (message.IsSBF == false) {
        return false;
      }
      bool gotStatus = false;
      try {
        TimeStamp = message.TimeStamp;
        Content = message.Content.Clone();
        // Blocks with other numbers are skipped. An exception ends the loop early but keeps the
        // result gathered so far.
        foreach (Message.SBFBlock sbf in message.SBF) {

          switch (sbf.BlockNumber) {
            case (int)Update.LBandReceiverStatus:
              // The conditional keeps an earlier true, so SetFrom reports true if any parser
              // succeeded.
              gotStatus = SetFromLBandReceiverStatus(sbf) ? true : gotStatus;
              break;
            case (int)Update.LBandTrackerStatus:
              gotStatus = SetFromLBandTrackerStatus(sbf) ? true : gotStatus;
              break;
            case (int)Update.LorlerixDecoderStatus:
              gotStatus = this.SetFromLorlerixDecoderStatus(sbf) ? true : gotStatus;
              break;
          }
        }
      }
      catch (Exception) {
        }
      return gotStatus;
      }

    private bool SetFromLorlerixDecoderStatus(Message.SBFBlock sbf) {
      try {
        this.ZeroLorlerixDecoderStatus();
        Message.SBFReader reader = new Message.SBFReader(sbf);
        this.RemoveHeader(reader);
        // After the header, a two-byte field is read and discarded before the lock byte.
        reader.ReadShort();

        byte signalLock = reader.ReadByte();
        // Only a lock byte of 2 counts as locked, and only an access byte of 1 counts as enabled.
        this.SignalLock = signalLock == 2;

        this.AccessEnabled = reader.ReadByte() == 1;

        int mode = reader.ReadByte();
        switch (mode) {
          case 1:
            this.GeoGatingMode = GeoGatingMode.Onshore;
            break;
          case 2:
            this.GeoGatingMode = GeoGatingMode.Offshore;
            break;
          default:
            this.GeoGatingMode = GeoGatingMode.Unknown;
            break;
          }

        int status = reader.ReadByte();
        switch (status) {
          case 0x10:
            this.GeoGatingStatus = GeoGatingStatus.OnshoreBoundaryCheck;
            break;
          case 0x11:
            this.GeoGatingStatus = GeoGatingStatus.OnshoreIsOnshore;
            break;
          case 0x20:
            this.GeoGatingStatus = GeoGatingStatus.OffshoreBoundaryCheck;
            break;
          case 0x21:
            this.GeoGatingStatus = GeoGatingStatus.OffshoreIsOffshore;
            break;
          case 0xFF:
            this.GeoGatingStatus = GeoGatingStatus.PositionTooOld;
            break;
          default:
            this.GeoGatingStatus = GeoGatingStatus.Disabled;
            break;
        }
        uint data = reader.ReadULong();
        // The flag word's low four bits map to four alarms: 0x5 sets BeamTableUpdate and
        // AccessChanged and clears the other two.
        this.BeamTableUpdate = (data & 1u) == 1u;
        this.NewStationList = (data & 2u) == 2u;
        this.AccessChanged = (data & 4u) == 4u;
        this.MessageReceived = (data & 8u) == 8u;
      }
      catch (Exception e) {
        System.Diagnostics.Trace.WriteLine("LBR1 CTRL - caught exception when decoding LorlerixDecoderStatus: " + e.Message);
        }
      // The method returns true in every case, including after a failed read. Fields read before
      // the failure keep their values, and the rest stay zeroed.
      return true;
      }

    private bool SetFromLBandTrackerStatus(Message.SBFBlock sbf) {
      try {
        this.ZeroLBandTrackerStatus();
        Message.SBFReader reader = new Message.SBFReader(sbf);
        this.RemoveHeader(reader);

        // The block gives a tracker count and a per-tracker record length, so records longer than
        // the fields TrackData reads are still stepped over correctly.
        int nrOfTrackers = reader.ReadByte();
        int lengthOfTracker = reader.ReadByte();

        // With no trackers the method returns false, leaving FrameSynch at false and
        // SignalStrength at 0 from the zeroing above.
        if (nrOfTrackers < 1) {
          return false;
          }

        for (int i = 0; i < nrOfTrackers; i++) {
          this.tracker.Add(new TrackData(reader, lengthOfTracker));
          }

        // Only the first tracker drives frame synch, signal strength and tracker status.
        this.FrameSynch = this.tracker[0].FrameSynch;
        this.SignalStrength = this.tracker[0].CN0;

        // ideally we want frame sync, a correlation peak, symbol sync and vit lock.
        this.trackerStatus = (TrackerStatus)this.tracker[0].Status;
      }
      catch (Exception e) {
        System.Diagnostics.Trace.WriteLine("LBR1 CTRL - caught exception when decoding LBandTrackerStatus: " + e.Message);
        // On failure, trackers parsed before the exception stay in the list.
        return false;
        }
      return true;
      }

    private bool SetFromLBandReceiverStatus(Message.SBFBlock sbf) {
      try {
        this.ZeroLBandReceiverStatus();
        Message.SBFReader reader = new Message.SBFReader(sbf);
        this.RemoveHeader(reader);

        // Fields are read in layout order: CPU load, a reserved byte, uptime, a discarded
        // link-problem count, then the flag word, whose bit 0 is the NVRAM reset flag.
        this.CPULoad = reader.ReadByte();
        reader.ReadByte(); // reserved
        this.UpTime = (int)reader.ReadULong();
        reader.ReadULong(); // communication link problems
        uint nfs = reader.ReadULong(); // flags
        this.NVRAMReset = (nfs & 1u) == 1u;

      }
      catch (Exception e) {
        System.Diagnostics.Trace.WriteLine("LBR1 CTRL - caught exception when decoding LBandReceiver Status: " + e.Message);
        }
      return true;
      }

    private void ZeroLBandReceiverStatus() {
      this.CPULoad = 0;
      this.UpTime = 0;
      this.NVRAMReset = false;
      }

    private void ZeroLorlerixDecoderStatus() {
      this.NewStationList = false;
      this.BeamTableUpdate = false;
      this.AccessChanged = false;
      this.MessageReceived = false;

      this.SignalLock = false;
      this.AccessEnabled = false;
      }

    /// <summary>
    /// The list is created on first use, which happens during construction through Zero, and is
    /// cleared on later calls.
    /// </summary>
    private void ZeroLBandTrackerStatus() {
      if (this.tracker == null) {
        this.tracker = new List<TrackData>();
        }
      else {
        this.tracker.Clear();
        }
      this.FrameSynch = false;
      this.SignalStrength = 0;
      }

    /// <summary>
    /// Skips the 14 header bytes that SBFBlock also parses (2 synch, 2 crc, 2 id, 2 length, 4 tow,
    /// 2 wnc), because the reader starts at the synch bytes of the block's Data.
    /// </summary>
    private void RemoveHeader(Message.SBFReader reader) {
      reader.ReadByte(); // SBF synch
      reader.ReadByte(); // SBF synch
      reader.ReadUShort(); // crc - don't care
      reader.ReadUInt16(); // block id - don't care
      reader.ReadUInt16(); // number of bytes
      reader.ReadULong(); // time stamp - don't care
      reader.ReadUShort(); // time stamp - don't care
      }

    #region Accessors...

    public int CPULoad { get; private set; }

    public int UpTime { get; private set; }

    public bool NVRAMReset { get; private set; }

    public bool NewStationList { get; private set; }
    public bool BeamTableUpdate { get; private set; }
    public bool AccessChanged { get; private set; }
    public bool MessageReceived { get; private set; }

    public bool SignalLock { get; private set; }
    public bool AccessEnabled { get; private set; }

    public GeoGatingMode GeoGatingMode { get; private set; }
    public GeoGatingStatus GeoGatingStatus { get; private set; }
    # region ILBandStatus

    public int NmrFlags {
      get {
        // Matches cases 0 to 2 in GetFlagDescription and GetFlagIsSet.
        return 3;
        }
      }

    public int NmrAlarms {
      get {
        int produce = 0;
        if (NewStationList) {
          produce++;
          }
        if (NVRAMReset) {
          produce++;
          }
        if (BeamTableUpdate) {
          produce++;
          }
        if (AccessChanged) {
          produce++;
          }
        if (MessageReceived) {
          produce++;
          }
        return produce;
        }
      }

    public double QualityPercent {
      // This is the raw signal strength, not scaled to a percentage.
      get { return SignalStrength; }
      }

    public string QualityDescription {
      get { return string.Format("SNR: {0:f1} dB/Hz", SignalStrength); }
      }

    public bool IsError {
      get {
        if (FrameSynch == false) {
          return true;
          }
        if (SignalLock == false) {
          return true;
          }

        return false; 
        }
      }

    public bool IsWarning {
      get {
        // The test is strictly below the minimum, so the constructor's initial strength, which
        // equals the minimum, raises no warning.
        if (SignalStrength < Status.SignalStrengthMinimum) {
          return true;
          }

        return false; 
        }
      }

    public bool IsGood {
      get { return !IsError && !IsWarning; }
      }

    public string GetFlagDescription(int i) {
      switch (i) {
        case 0:
          return "Frame Sync";
        case 1:
          return "Signal Lock";
        case 2:
          return "Access Enabled";
        }
      return string.Empty;
      }

    public bool GetFlagIsSet(int i) {
      switch (i) {
        case 0:
          return FrameSynch;
        case 1:
          return SignalLock;
        case 2:
          return AccessEnabled;
        }
      return false;
      }

    /// <summary>
    /// The counter advances only for set flags, in the same order NmrAlarms counts them. Example:
    /// with only NVRAMReset and MessageReceived set, 0 gives "NVRAM Reset" and 1 gives "Message
    /// Received". An index past the set alarms gives an empty string.
    /// </summary>
    public string GetAlarmDescription(int i) {
      int counter = -1;
      if (NewStationList) {
        counter++;
        }
      if (counter == i) {
        return "New Station List";
        }
      if (NVRAMReset) {
        counter++;
        }
      if (counter == i) {
        return "NVRAM Reset";
        }
      if (BeamTableUpdate) {
        counter++;
        }
      if (counter == i) {
        return "Beam Table Update";
        }
      if (AccessChanged) {
        counter++;
        }
      if (counter == i) {
        return "Access Changed";
        }
      if (MessageReceived) {
        counter++;
        }
      if (counter == i) {
        return "Message Received";
        }
      return string.Empty;
      }

    #endregion ILBandStatus

    public int NmrTracker {
      get { return tracker.Count; }
      }

    public TrackData GetTracker(int i) {
      return tracker[i];
      }

    public TrackerStatus TrackerStatus {
      get{return trackerStatus;}
    }

    public bool FrameSynch { get; private set; }
    public double SignalStrength { get; private set; }

    /// <summary>
    /// The fixed fields take 20 bytes (4+2+2+4+2+2+1+1+1+1). The loop then skips length minus 20 so
    /// the next record starts at its boundary, and a length of 20 or less skips nothing. CN0 is in
    /// hundredths: a raw 4350 gives 43.5. AvgPower is signed in hundredths, and the float frequency
    /// offset is truncated to an int.
    /// </summary>
    public class TrackData {
      public TrackData(Message.SBFReader reader, int length) {
        Frequency = (int)reader.ReadULong();
        length -= 4;
        BaudRate = reader.ReadUShort();
        length -= 2;
        ServiceID = reader.ReadUShort();
        length -= 2;
        FreqOffset = (int)reader.ReadFloat();
        length -= 4;
        CN0 = 0.01 * reader.ReadUShort();
        length -= 2;
        AvgPower = 0.01 * reader.ReadShort();
        length -= 2;
        AGCGain = reader.ReadByte();
        length -= 1;
        Mode = reader.ReadByte();
        length -= 1;
        Status = reader.ReadByte();
        length -= 1;
        Reserved = reader.ReadByte();
        length -= 1;
        // Frame synch is set only when the status byte equals 3.
        FrameSynch = this.Status == 3;
        for (int i = length; i > 0; i--) {
          reader.ReadByte(); // skip what's left of this block
          }
        }
      public int Frequency { get; private set; }
      public int BaudRate { get; private set; }
      public int ServiceID {get; private set; }
      public int FreqOffset { get; private set; }
      public double CN0 { get; private set; }
      public double AvgPower { get; private set; }
      public int AGCGain { get; private set; }
      public int Mode {get; private set; }
      public int Status { get; private set; }
      public int Reserved {get; private set; }
      public bool FrameSynch { get; private set; }
      }

    #endregion Accessors...

    #region Private...
    private const int ID = 107;

    private const string TheType = "Status";

    private List<TrackData> tracker;
    private TrackerStatus trackerStatus;

    /// <summary>
    /// These values are compared with SBFBlock.BlockNumber to choose the parser.
    /// </summary>
    public enum Update : int {
      LBandTrackerStatus = 4201, 
      LorlerixDecoderStatus = 4202,
      LBandReceiverStatus = 4200
      }

    #endregion Private...

  }
}
