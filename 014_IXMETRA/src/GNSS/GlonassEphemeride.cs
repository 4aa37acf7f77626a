using System;
using System.Collections.Generic;
using IXMETRA.Coord;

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
   }

   public interface IGlonassEphemeris
   {
      int NmrSV { get; }
      bool Contains(Slot slot);
      IGlonassEphemerisSV Find(Slot slot);
   }

   public class GlonassEphemeride : IGlonassEphemeride
   {
      Slot slot;
      GPSTime gpsTime;
      GloTime toi;
      GlonassPosn posn;
      GlonassM m;
      GlonassClock clock;
      GlonassStatus status;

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
      public bool IsHealthy { get { return status.BN == 0; } }

      public void SetSlot(Slot _slot) { slot = _slot; }

      /// <summary>
      /// Sets the reception time, and from it the time of issue in GLONASS time.
      /// </summary>
      public void SetGPSTime(GPSTime when)
      {
         gpsTime = new GPSTime(when);
         toi = new GloTime(when);
      }

      public void SetPosn(GlonassPosn _posn) { posn = _posn; }
      public void SetClock(GlonassClock _clock) { clock = _clock; }
      public void SetStatus(GlonassStatus _status) { status = _status; }
      public void SetM(GlonassM _m) { m = _m; }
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
      public bool IsHealthy { get { return ephems.Count > 0 && ephems[0].IsHealthy; } }
      public int NmrEphem { get { return ephems.Count; } }
      public IGlonassEphemeride GetEphem(int index) { return ephems[index]; }

      /// <summary>
      /// Puts the ephemeris first, replacing one with the same tb; at most max are kept.
      /// </summary>
      public void Add(IGlonassEphemeride ephem, int max)
      {
         ephems.RemoveAll(e => e.Posn.Tb == ephem.Posn.Tb && e.Posn.DayNo == ephem.Posn.DayNo);
         ephems.Insert(0, ephem);
         while (ephems.Count > max)
            ephems.RemoveAt(ephems.Count - 1);
      }
   }

   public class GlonassEphemeris : IGlonassEphemeris
   {
      public int MaxPerSV = 3;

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
         if (!svs.TryGetValue(ephem.Slot.Value, out sv))
         {
            sv = new GlonassEphemerisSV(ephem.Slot);
            svs.Add(ephem.Slot.Value, sv);
         }
         sv.Add(ephem, MaxPerSV);
         EventHandler handler = Changed;
         if (handler != null)
            handler(this, EventArgs.Empty);
      }

      public void Clear()
      {
         svs.Clear();
      }
   }
}
