/*
 * Holds GLONASS navigation-message data per slot and stores it in binary form. GlonassEphemeride
 * bundles one message's state vector, clock, status and GLONASS-M fields. GlonassEphemerisSV keeps
 * a short list of these per slot, most recently added first. GlonassEphemeris maps slot values to
 * those lists, raises Changed on each Update, and writes or reads the whole set. WriteTo emits
 * each slot's records oldest first, so reading them back through GlonassEphemerisSV.Add, which
 * inserts at the front, restores the same order; a record's fields must be read in exactly the
 * order GlonassEphemeride.WriteTo writes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// Immediate (ephemeris) data of a GLONASS navigation message: state vector in PZ-90 at tb.
   /// </summary>
   public class GlonassPosn
   {
      /// <summary>
      /// Day number within the four-year interval (NT).
      /// </summary>
      public int DayNo;
      /// <summary>
      /// Time of the frame start within the Moscow day, seconds (tk).
      /// </summary>
      public double Tk;
      /// <summary>
      /// Time of the state vector within the Moscow day, seconds (tb).
      /// </summary>
      public double Tb;
      public ECEF Position = new ECEF();
      public ECEF Velocity = new ECEF();
      public ECEF Acceleration = new ECEF();
      /// <summary>
      /// Age of the data, days (En).
      /// </summary>
      public int En;

      /// <summary>
      /// Copies the scalar fields with MemberwiseClone, then replaces the three vector references,
      /// which MemberwiseClone would share with the original, with what ECEF.Clone returns.
      /// </summary>
      public GlonassPosn Clone()
      {
         GlonassPosn p = (GlonassPosn)MemberwiseClone();
         p.Position = Position.Clone();
         p.Velocity = Velocity.Clone();
         p.Acceleration = Acceleration.Clone();
         return p;
      }
   }

   /// <summary>
   /// GLONASS-M only data.
   /// </summary>
   public class GlonassM
   {
      public bool IsM;
      /// <summary>
      /// User range accuracy index (FT).
      /// </summary>
      public int FT;

      /// <summary>
      /// A shallow copy is enough here, as both fields are value types; the same holds for the
      /// Clone of GlonassClock and of GlonassStatus.
      /// </summary>
      public GlonassM Clone() { return (GlonassM)MemberwiseClone(); }
   }

   public class GlonassClock
   {
      /// <summary>
      /// Satellite clock offset from GLONASS time (τn), seconds.
      /// </summary>
      public double Tau;
      /// <summary>
      /// Relative frequency offset (γn).
      /// </summary>
      public double Gamma;
      /// <summary>
      /// GLONASS time scale to UTC(SU) correction (τc), seconds.
      /// </summary>
      public double TauSys;

      public GlonassClock Clone() { return (GlonassClock)MemberwiseClone(); }
   }

   public class GlonassStatus
   {
      /// <summary>
      /// Frequency channel number, -7 to +6.
      /// </summary>
      public int Channel;
      /// <summary>
      /// Health flag Bn; 0 is healthy.
      /// </summary>
      public int BN;
      public int P1;
      public int P2;
      public int P3;
      public int P4;

      public bool IsHealthy() { return BN == 0; }

      public GlonassStatus Clone() { return (GlonassStatus)MemberwiseClone(); }
   }

   public interface IGlonassEphemeride
   {
      Slot Slot { get; }
      GloTime ToI { get; }
      GPSTime GPSTime { get; }
      GlonassPosn Posn { get; }
      GlonassM M { get; }
      GlonassClock Clock { get; }
      GlonassStatus Status { get; }
      bool IsHealthy { get; }
   }

   public interface IGlonassEphemerisSV
   {
      Slot Slot { get; }
      bool IsHealthy { get; }
      int NmrEphem { get; }
      IGlonassEphemeride GetEphem(int index);
      bool HasEphemeris { get; }
      /// <summary>
      /// The newest ephemeris, or null.
      /// </summary>
      IGlonassEphemeride Current { get; }
   }

   public interface IGlonassEphemeris : IFlattenable
   {
      int NmrSV { get; }
      bool Contains(Slot slot);
      IGlonassEphemerisSV Find(Slot slot);
   }

   /// <summary>
   /// Mutable holder for one message. SetPosn, SetClock, SetStatus and SetM keep the object passed
   /// in, not a copy, so later changes made by the caller show through.
   /// </summary>
   public class GlonassEphemeride : IGlonassEphemeride
   {
      Slot slot;
      GPSTime gpsTime;
      GloTime toi;
      GlonassPosn posn;
      GlonassM m;
      GlonassClock clock;
      GlonassStatus status;

      /// <summary>
      /// Starts with Slot.Null and fresh empty parts, so no property returns null before any setter
      /// runs.
      /// </summary>
      public GlonassEphemeride()
      {
         SetToDefault();
      }

      public void SetToDefault()
      {
         slot = Slot.Null;
         gpsTime = new GPSTime();
         toi = new GloTime();
         posn = new GlonassPosn();
         m = new GlonassM();
         clock = new GlonassClock();
         status = new GlonassStatus();
      }

      public Slot Slot { get { return slot; } }
      public GloTime ToI { get { return toi; } }
      /// <summary>
      /// When the data were received, in GPS time.
      /// </summary>
      public GPSTime GPSTime { get { return gpsTime; } }
      public GlonassPosn Posn { get { return posn; } }
      public GlonassM M { get { return m; } }
      public GlonassClock Clock { get { return clock; } }
      public GlonassStatus Status { get { return status; } }
      public bool IsHealthy { get { return status.IsHealthy(); } }

      public void SetSlot(Slot _slot) { slot = _slot; }

      /// <summary>
      /// Sets the reception time, and from it the time of issue in GLONASS time.
      /// </summary>
      public void SetGPSTime(GPSTime when)
      {
         gpsTime = new GPSTime(when);
         // The issue time is derived from the same instant by the GloTime constructor, so ToI
         // follows every change of GPSTime.
         toi = new GloTime(when);
      }

      public void SetPosn(GlonassPosn _posn) { posn = _posn; }
      public void SetClock(GlonassClock _clock) { clock = _clock; }
      public void SetStatus(GlonassStatus _status) { status = _status; }
      public void SetM(GlonassM _m) { m = _m; }

      /// <summary>
      /// Writes X, Y, Z as three doubles; ReadECEF reads them back in that order.
      /// </summary>
      static void Write(BinaryWriter writer, ECEF e)
      {
         writer.Write(e.X); writer.Write(e.Y); writer.Write(e.Z);
      }

      static ECEF ReadECEF(BinaryReader reader)
      {
         double x = reader.ReadDouble(), y = reader.ReadDouble();
         return new ECEF(x, y, reader.ReadDouble());
      }

      /// <summary>
      /// Record layout: slot, reception time, then DayNo, Tk, Tb, En, position, velocity,
      /// acceleration, IsM, FT, Tau, Gamma, TauSys, Channel, BN and P1 to P4. ReadFrom mirrors this
      /// order field by field, so a field added here must be added there at the same place.
      /// </summary>
      internal static void WriteTo(BinaryWriter writer, IGlonassEphemeride e)
      {
         e.Slot.WriteTo(writer);
         Almanac.WriteTime(writer, e.GPSTime);
         writer.Write(e.Posn.DayNo); writer.Write(e.Posn.Tk); writer.Write(e.Posn.Tb); writer.Write(e.Posn.En);
         Write(writer, e.Posn.Position); Write(writer, e.Posn.Velocity); Write(writer, e.Posn.Acceleration);
         writer.Write(e.M.IsM); writer.Write(e.M.FT);
         writer.Write(e.Clock.Tau); writer.Write(e.Clock.Gamma); writer.Write(e.Clock.TauSys);
         writer.Write(e.Status.Channel); writer.Write(e.Status.BN);
         writer.Write(e.Status.P1); writer.Write(e.Status.P2); writer.Write(e.Status.P3); writer.Write(e.Status.P4);
      }

      /// <summary>
      /// Returns null when the slot cannot be read; running out of data later in the record makes
      /// the reader throw, which GlonassEphemeris.ReadFrom catches.
      /// </summary>
      internal static GlonassEphemeride ReadFrom(BinaryReader reader)
      {
         GlonassEphemeride e = new GlonassEphemeride();
         Slot slot = new Slot();
         if (!slot.ReadFrom(reader))
            return null;
         e.SetSlot(slot);
         // Going through SetGPSTime rebuilds ToI from the stored reception time rather than
         // reading it from the stream.
         e.SetGPSTime(Almanac.ReadTime(reader));
         e.posn.DayNo = reader.ReadInt32(); e.posn.Tk = reader.ReadDouble(); e.posn.Tb = reader.ReadDouble(); e.posn.En = reader.ReadInt32();
         e.posn.Position = ReadECEF(reader); e.posn.Velocity = ReadECEF(reader); e.posn.Acceleration = ReadECEF(reader);
         e.m.IsM = reader.ReadBoolean(); e.m.FT = reader.ReadInt32();
         e.clock.Tau = reader.ReadDouble(); e.clock.Gamma = reader.ReadDouble(); e.clock.TauSys = reader.ReadDouble();
         e.status.Channel = reader.ReadInt32(); e.status.BN = reader.ReadInt32();
         e.status.P1 = reader.ReadInt32(); e.status.P2 = reader.ReadInt32(); e.status.P3 = reader.ReadInt32(); e.status.P4 = reader.ReadInt32();
         return e;
      }
   }

   /// <summary>
   /// The ephemerides of one GLONASS slot, newest first.
   /// </summary>
   public class GlonassEphemerisSV : IGlonassEphemerisSV
   {
      Slot slot;
      List<IGlonassEphemeride> ephems = new List<IGlonassEphemeride>();

      public GlonassEphemerisSV(Slot _slot)
      {
         slot = _slot;
      }

      public Slot Slot { get { return slot; } }
      /// <summary>
      /// Health is judged on the most recently added record only; an empty list counts as
      /// unhealthy.
      /// </summary>
      public bool IsHealthy { get { return ephems.Count > 0 && ephems[0].IsHealthy; } }
      public int NmrEphem { get { return ephems.Count; } }
      /// <summary>
      /// Index 0 is the most recently added record; an index outside 0 to NmrEphem-1 throws from
      /// the list.
      /// </summary>
      public IGlonassEphemeride GetEphem(int index) { return ephems[index]; }
      public bool HasEphemeris { get { return ephems.Count > 0; } }
      public IGlonassEphemeride Current { get { return ephems.Count > 0 ? ephems[0] : null; } }

      /// <summary>
      /// Puts the ephemeris first, replacing one with the same tb; at most max are kept.
      /// </summary>
      public void Add(IGlonassEphemeride ephem, int max)
      {
         // A record counts as the same issue when both Tb and DayNo match. Example with max 3 and
         // list [A, B, C]: adding D with a new tb gives [D, A, B, C], trimmed to [D, A, B]; if D
         // matches B instead, B is removed first and the result is [D, A, C].
         ephems.RemoveAll(e => e.Posn.Tb == ephem.Posn.Tb && e.Posn.DayNo == ephem.Posn.DayNo);
         ephems.Insert(0, ephem);
         // A max of 0 leaves the list empty after the new record is inserted.
         while (ephems.Count > max)
            ephems.RemoveAt(ephems.Count - 1);
      }
   }

   public class GlonassEphemeris : IGlonassEphemeris
   {
      /// <summary>
      /// Cap passed to each slot's Add; changing it affects only later additions and does not trim
      /// lists already held.
      /// </summary>
      public int MaxPerSV = 3;

      /// <summary>
      /// Keyed by Slot.Value, so enumeration and WriteTo go in ascending slot value.
      /// </summary>
      SortedDictionary<int, GlonassEphemerisSV> svs = new SortedDictionary<int, GlonassEphemerisSV>();

      public event EventHandler Changed;

      public int NmrSV { get { return svs.Count; } }

      public bool Contains(Slot slot) { return svs.ContainsKey(slot.Value); }

      public IGlonassEphemerisSV Find(Slot slot)
      {
         GlonassEphemerisSV sv;
         return svs.TryGetValue(slot.Value, out sv) ? sv : null;
      }

      public void Update(IGlonassEphemeride ephem)
      {
         GlonassEphemerisSV sv;
         // A slot seen for the first time gets its own list.
         if (!svs.TryGetValue(ephem.Slot.Value, out sv))
         {
            sv = new GlonassEphemerisSV(ephem.Slot);
            svs.Add(ephem.Slot.Value, sv);
         }
         sv.Add(ephem, MaxPerSV);
         // Taking a local copy keeps the null test and the call on the same delegate even if
         // subscribers change in between.
         EventHandler handler = Changed;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      /// <summary>
      /// Empties every slot without raising Changed.
      /// </summary>
      public void Clear()
      {
         svs.Clear();
      }

      #region IFlattenable

      /// <summary>
      /// Found by running a full Encode and taking its length, so each read costs a complete
      /// encoding.
      /// </summary>
      public int BytesRequired { get { return Encode().Length; } }

      public bool Decode(Bytes bytes) { return Flat.Decode(this, bytes); }
      public Bytes Encode() { return Flat.Encode(this); }

      /// <summary>
      /// As GPSEphemeris.ReadFrom: oldest first, unchanged on bad data.
      /// </summary>
      public bool ReadFrom(BinaryReader reader)
      {
         // Records go into a fresh dictionary that replaces svs only after all n are read, so a
         // failure at any point leaves the held data unchanged. Each record passes through Add
         // with the current MaxPerSV, so a stream with more records per slot than MaxPerSV keeps
         // only the last ones read, which are the newest.
         var read = new SortedDictionary<int, GlonassEphemerisSV>();
         try
         {
            // The count comes first; a negative count reads no records and yields an empty set.
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
               GlonassEphemeride e = GlonassEphemeride.ReadFrom(reader);
               // An unreadable slot stops the read and reports failure.
               if (e == null)
                  return false;
               GlonassEphemerisSV sv;
               if (!read.TryGetValue(e.Slot.Value, out sv))
                  read.Add(e.Slot.Value, sv = new GlonassEphemerisSV(e.Slot));
               sv.Add(e, MaxPerSV);
            }
         }
         catch (Exception)
         {
            // Any exception from the reader, such as running out of data, is reported as failure.
            return false;
         }
         svs = read;
         return true;
      }

      public void WriteTo(BinaryWriter writer)
      {
         var all = new List<IGlonassEphemeride>();
         // Each slot's list is walked from its last index down to 0, writing oldest first; reading
         // back with Add rebuilds newest-first order. Example: [A, B, C] is written C, B, A and
         // read back as [A, B, C].
         foreach (GlonassEphemerisSV sv in svs.Values)
            for (int i = sv.NmrEphem - 1; i >= 0; i--)
               all.Add(sv.GetEphem(i));
         // The record count precedes the records, as ReadFrom expects.
         writer.Write(all.Count);
         foreach (IGlonassEphemeride e in all)
            GlonassEphemeride.WriteTo(writer, e);
      }

      #endregion
   }
}
