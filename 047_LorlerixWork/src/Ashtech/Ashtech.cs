/*
 * Decodes binary receiver message payloads into typed records: GPS almanac entries, an RTCM
 * correction message with a header and per-type records, and a position message. Each SetFrom
 * follows the same path. It rejects query messages and messages whose type tag differs from
 * RxType, and checks the payload size where one is fixed. It then resets state with Zero and reads
 * fields in a fixed order through an OrderedBinaryReader over message.Data. Any exception is
 * logged through Debug, state is zeroed and false is returned. The almanac records then copy their
 * fields into an AlmanacGPSSV through Extract.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;

using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.Sharp;

using Lorlerix.API;
using Lorlerix.APISupport;



namespace Lorlerix.Work.Ashtech
{
  // Subset of NMEA and RTCM messages defined in Ashtech PB220 Protocol Document


  /// <summary>
  /// NMEA transit message SAL - NAVSTAR Almanac
  /// </summary>
  /// <remarks>
  ///     $PASHR,SAL,hhmmss.ss,hhmmss.ss,sv,health,ecc,inc,roota,Ro,RodDOT,Omega,Omegao,Mo,af0,af1,*hh
  /// </remarks>
  internal class SAL : GPSAlmanacSVInfo
  {
    /// <summary>
    /// Type tag passed to the base constructor and compared with message.GetType() in SetFrom;
    /// Query is built from the same tag.
    /// </summary>
    public static readonly string RxType = "SAL";
    /// <summary>
    /// SetFrom rejects any payload whose size differs from this before reading a single field.
    /// </summary>
    public static readonly int Length = 68;
    public static readonly bool WordChecksum = true;
    public static readonly Message Query = new Message(RxType, true);

    public SAL()
      : base(RxType)
    {
      Zero();
    }

    /// <summary>
    /// Resets every field; the angle fields become null rather than a zero angle, so a reset record
    /// carries no angle values at all.
    /// </summary>
    public void Zero()
    {
      TOI = new GPSTime();
      PRN = PRN.Null;
      TOA = new GPSTime();
      Health = 0;
      Eccent = 0;
      I0 = null;
      OmegaDot = null;
      RootA = 0;
      Omega0 = null;
      Omega = null;
      M0 = null;
      AF0 = 0;
      AF1 = 0;
    }

    /// <summary>
    /// Returns true only when the whole payload was read; the reads below must stay in wire order,
    /// since each one consumes bytes that the next one depends on.
    /// </summary>
    public bool SetFrom(Message message)
    {
      if (message.IsQuery)
        return false;
      if (message.GetType() != RxType)
        return false;

      Bytes data = message.Data;
      if (data.Length != Length)
        return false;

      try
      {
        Zero();

        OrderedBinaryReader reader;

        using (reader = new OrderedBinaryReader(new BytesReader(data), ByteOrder.Unix))
        {
          // When is copied before parsing and Zero does not clear it, so it keeps the message time
          // even when parsing fails.
          When = message.When;

          // The raw satellite number is shifted by one, e.g. a raw 4 becomes PRN 5.
          PRN = new PRN(reader.ReadIntAsShort() + 1);
          Health = reader.ReadIntAsShort();

          Eccent = reader.ReadSingle();

          // Kept in a local until the week number is resolved at the end, where it becomes the
          // seconds part of TOA.
          double TOWA = reader.ReadIntAsLong();

          I0 = new Angle(new SemiCircle(reader.ReadSingle()));
          OmegaDot = new Angle(new SemiCircle(reader.ReadSingle()));
          RootA = reader.ReadDouble();
          // A zero eccentricity together with a zero RootA is treated as an empty almanac slot;
          // this early return skips Zero, so the fields read so far stay set.
          if ((Eccent == 0) && (RootA == 0))
            return false;

          Omega0 = new Angle(new SemiCircle(reader.ReadDouble()));
          Omega = new Angle(new SemiCircle(reader.ReadDouble()));
          M0 = new Angle(new SemiCircle(reader.ReadDouble()));

          AF0 = reader.ReadSingle();
          AF1 = reader.ReadSingle();

          int WN = reader.ReadIntAsShort();
          int refWN = reader.ReadIntAsShort();
          double TOW = reader.ReadIntAsLong();

          // The almanac week is compared with only the low 8 bits of the reference week and folded
          // into the range -128..128. For example, refWN 1025 (1025 % 256 = 1) and WN 255 give
          // 254, folded to -2, so WN becomes 1023.
          int weekDiff = WN - (refWN % 256);
          if (weekDiff < -128)
            weekDiff += 256;
          else if (weekDiff > 128)
            weekDiff -= 256;
          WN = refWN + weekDiff;

          TOA = new GPSTime(WN, TOWA);
          // The time of issue uses the reference week unchanged, unlike TOA.
          TOI = new GPSTime(refWN, TOW);
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        // Zeroing here discards any fields already read, so a caller never sees a half-filled
        // record after an exception.
        Zero();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Copies every field into sv and always returns true; the angle fields are cast to SAngle on
    /// the way.
    /// </summary>
    public override bool Extract(AlmanacGPSSV sv)
    {
      sv.PRN = PRN;
      sv.ToI = TOI;
      sv.ToA = TOA;
      sv.Health = Health;
      sv.Eccent = Eccent;
      sv.I0 = (SAngle)I0;
      sv.OmegaDot = (SAngle)OmegaDot;
      sv.RootA = RootA;
      sv.Omega0 = (SAngle)Omega0;
      sv.Omega = (SAngle)Omega;
      sv.M0 = (SAngle)M0;
      sv.Af0 = AF0;
      sv.Af1 = AF1;

      return true;
    }

    public GPSTime TOI { get; set; }
    public PRN PRN { get; set; }
    public GPSTime TOA { get; set; }
    public int Health { get; set; }
    public double Eccent { get; set; }
    public Angle I0 { get; set; }
    public Angle OmegaDot { get; set; }
    public double RootA { get; set; }
    public Angle Omega0 { get; set; }
    public Angle Omega { get; set; }
    public Angle M0 { get; set; }
    public double AF0 { get; set; }
    public double AF1 { get; set; }

  }


  /// <summary>
  /// NMEA transit message ALM - NAVSTAR Almanac
  /// </summary>
  /// <remarks>
  ///    $PASHR,ALM,hhmmss.ss, hhmmss.ss, sv, health, ecc, inc, roota, Ro, RodDOT, Omega, Omegao, Mo, af0, af1*hh<CR><LF>
  /// </remarks>
  internal class ALM : GPSAlmanacSVInfo
  {
    /// <summary>
    /// Same payload layout, length and parsing rules as SAL; only the type tag differs.
    /// </summary>
    public static readonly string RxType = "ALM";
    public static readonly int Length = 68;
    public static readonly bool WordChecksum = true;
    public static readonly Message Query = new Message(SAL.RxType, true);

    public ALM()
      : base(RxType)
    {
      Zero();
    }

    public void Zero()
    {
      TOI = new GPSTime();
      PRN = PRN.Null;
      TOA = new GPSTime();
      Health = 0;
      Eccent = 0;
      I0 = null;
      OmegaDot = null;
      RootA = 0;
      Omega0 = null;
      Omega = null;
      M0 = null;
      AF0 = 0;
      AF1 = 0;
    }

    /// <summary>
    /// Mirrors SAL.SetFrom step for step; keep the two in step when changing the field order.
    /// </summary>
    public bool SetFrom(Message message)
    {
      if (message.IsQuery)
        return false;
      if (message.GetType() != RxType)
        return false;

      Bytes data = message.Data;
      if (data.Length != Length)
        return false;

      try
      {
        Zero();

        OrderedBinaryReader reader;

        using (reader = new OrderedBinaryReader(new BytesReader(data), ByteOrder.Unix))
        {
          When = message.When;

          PRN = new PRN(reader.ReadIntAsShort() + 1);
          Health = reader.ReadIntAsShort();

          Eccent = reader.ReadSingle();

          double TOWA = reader.ReadIntAsLong();

          I0 = new Angle(new SemiCircle(reader.ReadSingle()));
          OmegaDot = new Angle(new SemiCircle(reader.ReadSingle()));
          RootA = reader.ReadDouble();
          if ((Eccent == 0) && (RootA == 0))
            return false;

          Omega0 = new Angle(new SemiCircle(reader.ReadDouble()));
          Omega = new Angle(new SemiCircle(reader.ReadDouble()));
          M0 = new Angle(new SemiCircle(reader.ReadDouble()));

          AF0 = reader.ReadSingle();
          AF1 = reader.ReadSingle();

          int WN = reader.ReadIntAsShort();
          int refWN = reader.ReadIntAsShort();
          double TOW = reader.ReadIntAsLong();

          // Same week folding, e.g. refWN 1279 (1279 % 256 = 255) and WN 2 give -253, raised to 3,
          // so WN becomes 1282.
          int weekDiff = WN - (refWN % 256);
          if (weekDiff < -128)
            weekDiff += 256;
          else if (weekDiff > 128)
            weekDiff -= 256;
          WN = refWN + weekDiff;

          TOA = new GPSTime(WN, TOWA);
          TOI = new GPSTime(refWN, TOW);
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        Zero();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Same field-by-field copy as SAL.Extract, always returning true.
    /// </summary>
    public override bool Extract(AlmanacGPSSV sv)
    {
      sv.PRN = PRN;
      sv.ToI = TOI;
      sv.ToA = TOA;
      sv.Health = Health;
      sv.Eccent = Eccent;
      sv.I0 = (SAngle)I0;
      sv.OmegaDot = (SAngle)OmegaDot;
      sv.RootA = RootA;
      sv.Omega0 = (SAngle)Omega0;
      sv.Omega = (SAngle)Omega;
      sv.M0 = (SAngle)M0;
      sv.Af0 = AF0;
      sv.Af1 = AF1;

      return true;
    }

    public GPSTime TOI { get; set; }
    public PRN PRN { get; set; }
    public GPSTime TOA { get; set; }
    public int Health { get; set; }
    public double Eccent { get; set; }
    public Angle I0 { get; set; }
    public Angle OmegaDot { get; set; }
    public double RootA { get; set; }
    public Angle Omega0 { get; set; }
    public Angle Omega { get; set; }
    public Angle M0 { get; set; }
    public double AF0 { get; set; }
    public double AF1 { get; set; }

  }


  internal partial class MSB : RTCMMessageInfo
  {
    public static readonly string RxType = "MSB";
    public static readonly bool WordChecksum = true;
    public static readonly Message Query = new Message(MSB.RxType, true);

    /// <summary>
    /// Leading block of every MSB payload; it must be read first because RepeatCounter and RTCMType
    /// drive how the rest of the reader is consumed.
    /// </summary>
    public class Header
    {
      public Header()
      {
        Zero();
      }

      public void Zero()
      {
        BytesCount = 0;
        RTCMType = 0;
        RepeatCounter = 0;
        BaseStationID = 0;
        ZCount = 0;
        Health = 0;
        Sequence = 0;
        UTC = TimeSpan.Zero;
      }

      /// <summary>
      /// Reads the header fields in fixed order from the shared reader, leaving it positioned at
      /// the first record.
      /// </summary>
      public bool SetFrom(OrderedBinaryReader reader)
      {
        try
        {
          Zero();

          BytesCount = reader.ReadIntAsShort();

          RTCMType = reader.ReadChar();
          RepeatCounter = reader.ReadChar();
          BaseStationID = reader.ReadIntAsShort();

          ZCount = reader.ReadIntAsShort();
          int HealthAndSequence = reader.ReadChar();

          // Shift binds tighter than the mask, so Health is the top three bits and Sequence the
          // low five. For example, 0xA5 gives Health 5 and Sequence 5.
          Health = HealthAndSequence >> 5 & 0x7;
          Sequence = HealthAndSequence & 0x1F;

          int nHours = reader.ReadChar();
          int minutes = reader.ReadChar();
          int nSeconds = reader.ReadChar();
          // Hours, minutes and seconds are summed without range checks, e.g. 12:30:15 gives 45015
          // seconds.
          double dSeconds = nHours * 3600 + minutes * 60 + nSeconds;
          TimeSpan span = TimeSpan.FromSeconds(dSeconds);
          UTC = span;
        }
        catch (Exception e)
        {
          Debug.WriteLine(e.Message);
          Zero();
          return false;
        }

        return true;
      }

      /// <summary>
      /// MSB.SetFrom requires the payload length to equal this value plus five.
      /// </summary>
      public int BytesCount { get; set; }
      public int RTCMType { get; set; }
      public int RepeatCounter { get; set; }
      public int BaseStationID { get; set; }
      public int ZCount { get; set; }
      public int Health { get; set; }
      public int Sequence { get; set; }
      public TimeSpan UTC { get; set; }
    }

    public partial class Type1
    {
      public Type1()
      {
        Zero();
      }

      public void Zero()
      {
        UDRE = 0;
        ThePRN = PRN.Null;
        IODE = 0;
        PRC = 0;
        RRC = 0;
      }

      public int UDRE { get; set; }
      /// <summary>
      /// Held as ValueType, so readers must cast it back to PRN.
      /// </summary>
      public ValueType ThePRN { get; set; }
      public int IODE { get; set; }
      public double PRC { get; set; }
      public double RRC { get; set; }
    }

    public class Type3
    {
      public Type3()
      {
        Zero();
      }

      /// <summary>
      /// Creates the ECEF on the first call (from the constructor) and resets the same instance
      /// afterwards.
      /// </summary>
      public void Zero()
      {
        if (TheECEF == null)
          TheECEF = new ECEF();
        TheECEF.Reset();
      }

      public bool SetFrom(OrderedBinaryReader reader)
      {
        try
        {
          Zero();

          // Each coordinate is an integer in hundredths, e.g. 123456 becomes 1234.56.
          double x = 0.01 * reader.ReadLong();
          double y = 0.01 * reader.ReadLong();
          double z = 0.01 * reader.ReadLong();
          TheECEF.Set(x, y, z);
        }
        catch (Exception e)
        {
          Debug.WriteLine(e.Message);
          Zero();
          return false;
        }

        return true;
      }

      public ECEF TheECEF { get; set; }
    }

    public class Type18
    {
      public Type18()
      {
        Zero();
      }

      public void Zero()
      {
      }

      /// <summary>
      /// Always returns false, so DecodeType18 adds no records.
      /// </summary>
      public bool SetFrom(OrderedBinaryReader reader)
      {
        return false;
      }
    }

    public class Type19
    {
      public Type19()
      {
        Zero();
      }

      public void Zero()
      {
      }

      /// <summary>
      /// Always returns false, so DecodeType19 adds no records.
      /// </summary>
      public bool SetFrom(OrderedBinaryReader reader)
      {
        return false;
      }
    }

    public MSB()
      : base(MSB.RxType)
    {
      Zero();
    }

    /// <summary>
    /// Creates the header and lists on the first call from the constructor, then clears them in
    /// place, so references held by callers stay the same objects.
    /// </summary>
    public void Zero()
    {
      if (TheHeader == null)
        TheHeader = new MSB.Header();
      if (TheType1 == null)
        TheType1 = new List<MSB.Type1>();
      if (TheType3 == null)
        TheType3 = new List<MSB.Type3>();
      if (TheType18 == null)
        TheType18 = new List<MSB.Type18>();
      if (TheType19 == null)
        TheType19 = new List<MSB.Type19>();

      TheHeader.Zero();
      TheType1.Clear();
      TheType3.Clear();
      TheType18.Clear();
      TheType19.Clear();
    }

    /// <summary>
    /// Returns true only for RTCM types 1 and 3 decoded without error; any other type leaves
    /// bIsNormal false, so the message is zeroed and rejected.
    /// </summary>
    public bool SetFrom(Message message)
    {
      if (message.IsQuery)
        return false;
      if (message.GetType() != RxType)
        return false;

      bool done = false;
      bool bIsNormal;

      Bytes data = message.Data;
      try
      {
        Zero();

        OrderedBinaryReader reader;

        using (reader = new OrderedBinaryReader(new BytesReader(data), ByteOrder.Unix))
        {
          When = message.When;

          if (!TheHeader.SetFrom(reader))
            return false;

          // The total size is checked against the header's byte count, e.g. BytesCount 40 requires
          // a 45-byte payload.
          if (data.Length != TheHeader.BytesCount + 5)
            return false;

          bIsNormal = false;

          switch (TheHeader.RTCMType)
          {
            case 1:
              bIsNormal = DecodeType1(reader);
              break;

            case 3:
              bIsNormal = DecodeType3(reader);
              break;

            default:
              break;
          }

          // A failed or unhandled body clears the header as well, so afterwards RTCMType reads 0
          // and every IsTypeN property is false.
          if (!bIsNormal)
            Zero();

          done = bIsNormal;
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        Zero();
        return false;
      }

      return done;
    }

    public Header TheHeader { get; set; }
    public List<Type1> TheType1 { get; set; }
    public List<Type3> TheType3 { get; set; }
    public List<Type18> TheType18 { get; set; }
    public List<Type19> TheType19 { get; set; }

    /// <summary>
    /// Derived from the header, so it reflects only the last SetFrom call.
    /// </summary>
    public bool IsType1
    {
      get { return TheHeader.RTCMType == 1 ? true : false; }
    }

    public bool IsType3
    {
      get { return TheHeader.RTCMType == 3 ? true : false; }
    }

    public bool IsType18
    {
      get { return TheHeader.RTCMType == 18 ? true : false; }
    }

    public bool IsType19
    {
      get { return TheHeader.RTCMType == 19 ? true : false; }
    }

    /// <summary>
    /// Fixed value that does not depend on the decoded message.
    /// </summary>
    public bool IsRefStation
    {
      get { return false; }
    }

    public bool IsIALA
    {
      get { return true; }
    }

    public bool Extract(IXMETRA.IO.RTCM.Message message)
    {
      bool done = false;

      return done;
    }

    /// <summary>
    /// Reads RepeatCounter records one after another from the reader. A record whose SetFrom
    /// returns false is skipped, but the loop continues, so true can come back with fewer entries
    /// than the counter.
    /// </summary>
    private bool DecodeType1(OrderedBinaryReader reader)
    {
      try
      {
        int repeat = TheHeader.RepeatCounter;

        for (int i = 0; i < repeat; ++i)
        {
          Type1 data = new Type1();
          if (data.SetFrom(reader))
            TheType1.Add(data);
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        Zero();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Reads exactly one position record whatever RepeatCounter holds, and returns true even if
    /// that record failed to parse.
    /// </summary>
    private bool DecodeType3(OrderedBinaryReader reader)
    {
      try
      {
        Type3 data = new Type3();
        if (data.SetFrom(reader))
          TheType3.Add(data);
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        Zero();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Same repeat loop as DecodeType1, over Type18 records.
    /// </summary>
    private bool DecodeType18(OrderedBinaryReader reader)
    {
      try
      {
        int repeat = TheHeader.RepeatCounter;

        for (int i = 0; i < repeat; ++i)
        {
          Type18 data = new Type18();
          if (data.SetFrom(reader))
            TheType18.Add(data);
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        Zero();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Same repeat loop as DecodeType1, over Type19 records.
    /// </summary>
    private bool DecodeType19(OrderedBinaryReader reader)
    {
      try
      {
        int repeat = TheHeader.RepeatCounter;

        for (int i = 0; i < repeat; ++i)
        {
          Type19 data = new Type19();
          if (data.SetFrom(reader))
            TheType19.Add(data);
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        Zero();
        return false;
      }

      return true;
    }

  }


  /// <summary>
  /// Parses the position message envelope. It checks the query flag, the type tag and the fixed
  /// length, then sets only When; no position fields are read from the payload.
  /// </summary>
  internal class PBN : GPSPositionInfo
  {
    public PBN()
      : base(RxType)
    {
      Zero();
    }

    public void Zero()
    {
    }

    public bool SetFrom(Message message)
    {
      if (message.IsQuery)
        return false;
      if (message.GetType() != RxType)
        return false;

      Bytes data = message.Data;
      if (data.Length != Length)
        return false;

      try
      {
        Zero();

        OrderedBinaryReader reader;

        using (reader = new OrderedBinaryReader(new BytesReader(data), ByteOrder.Unix))
        {
          When = message.When;
        }
      }
      catch (Exception e)
      {
        Debug.WriteLine(e.Message);
        Zero();
        return false;
      }

      return true;
    }
    public static readonly string RxType = "PBN";
    /// <summary>
    /// Payload size required by SetFrom before any reading.
    /// </summary>
    public static readonly int Length = 54;
    public static readonly bool WordChecksum = true;
    public static readonly Message Query = new Message(RxType, true);
  }



}
