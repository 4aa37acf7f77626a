/*
 * Holds what is known of the satellites in view, per system, together with dilution-of-precision
 * values and the health that an almanac last gave. Constellation builds SVInfo records through its
 * AddSV overloads, which pass each one through Make to set position and flags before adding it to
 * the GPS, GLONASS or other SVInfoSet list. Copy rebuilds those lists from any IConstellation by
 * copying each record. The Flags word is the shared state: the HasSNR and HasSNRL2 bits back
 * HasSNR and HasSNRL2, and the use and health properties are read from the other bits. DOP records
 * whether a full set or only HDOP is known, and SVHealthSet keeps almanac health per PRN and per
 * slot.
 */
using System;
using System.Collections.Generic;

namespace IXMETRA.GNSS
{
   [Flags]
   public enum SVInfoFlags
   {
      None = 0,
      HasSNR = 1,
      HasSNRL2 = 2,
      UsedInPositionFix = 4,
      /// <summary>
      /// An alias with the same value 4, so testing either name tests the same bit.
      /// </summary>
      UsedInSolution = UsedInPositionFix,
      UsedInRTK = 8,
      IsDBEEstimated = 16,
      IsRangeBoosted = 32,
      IsUsedIn3DFix = 64,
      Unhealthy = 128,
      BadSVAlmanac = 256,
   }

   /// <summary>
   /// What is known of one satellite in view: where it is, its signal strength and how the fix
   /// uses it.
   /// </summary>
   public interface ISVInfo<TId>
   {
      TId Ident { get; }
      bool HasPosition { get; }
      SAngle Elev { get; }
      SAngle Azi { get; }
      bool HasSNR { get; }
      /// <summary>
      /// C/N0 on L1, dB-Hz.
      /// </summary>
      double SNR { get; }
      bool HasSNRL2 { get; }
      double SNR_L2 { get; }
      SVInfoFlags Flags { get; }
      /// <summary>
      /// A signal of it is received (an SNR is known).
      /// </summary>
      bool IsTracked { get; }
      bool IsUsed { get; }
      bool IsHealthy { get; }
   }

   public interface IGPSSVInfo : ISVInfo<PRN>
   {
      PRN PRN { get; }
   }

   public interface IGlonassSVInfo : ISVInfo<Slot>
   {
      Slot Slot { get; }
   }

   /// <summary>
   /// Position and SNR are filled in through SetPosition, SetSNR and SetSNRL2. HasSNR and HasSNRL2
   /// are read from Flags bits, not from the stored values.
   /// </summary>
   public class SVInfo<TId> : ISVInfo<TId>
   {
      public SVInfo(TId ident)
      {
         Ident = ident;
         // Elev and Azi read zero, and HasPosition stays false, until SetPosition is called.
         Elev = Azi = SAngle.Zero;
      }

      /// <summary>
      /// Copies both SNR values whatever their state, then ORs in the HasSNR bits from the source's
      /// properties. A source whose HasSNR is not backed by its Flags still arrives as tracked.
      /// </summary>
      public SVInfo(ISVInfo<TId> sv)
      {
         Ident = sv.Ident;
         HasPosition = sv.HasPosition;
         Elev = sv.Elev;
         Azi = sv.Azi;
         snr = sv.SNR;
         snrL2 = sv.SNR_L2;
         Flags = sv.Flags;
         if (sv.HasSNR) Flags |= SVInfoFlags.HasSNR;
         if (sv.HasSNRL2) Flags |= SVInfoFlags.HasSNRL2;
      }

      double snr, snrL2;

      public TId Ident { get; private set; }
      public virtual bool HasPosition { get; private set; }
      public virtual SAngle Elev { get; private set; }
      public virtual SAngle Azi { get; private set; }
      /// <summary>
      /// Assigning Flags also replaces the HasSNR bits. Setting it without them after SetSNR makes
      /// HasSNR false, although the stored SNR keeps its value.
      /// </summary>
      public SVInfoFlags Flags { get; set; }

      public virtual bool HasSNR { get { return (Flags & SVInfoFlags.HasSNR) != 0; } }
      public virtual double SNR { get { return snr; } }
      public virtual bool HasSNRL2 { get { return (Flags & SVInfoFlags.HasSNRL2) != 0; } }
      public virtual double SNR_L2 { get { return snrL2; } }

      /// <summary>
      /// Tracked on either band. An SV with only an L2 value counts as tracked.
      /// </summary>
      public bool IsTracked { get { return HasSNR || HasSNRL2; } }
      /// <summary>
      /// True if any of the three use bits is set. For example, Flags 8 (UsedInRTK) gives true,
      /// while 129 (HasSNR with Unhealthy) gives false.
      /// </summary>
      public bool IsUsed { get { return (Flags & (SVInfoFlags.UsedInPositionFix | SVInfoFlags.UsedInRTK | SVInfoFlags.IsUsedIn3DFix)) != 0; } }
      /// <summary>
      /// Reads only the Unhealthy bit, so BadSVAlmanac alone leaves the SV healthy.
      /// </summary>
      public bool IsHealthy { get { return (Flags & SVInfoFlags.Unhealthy) == 0; } }

      public void SetPosition(SAngle elev, SAngle azi)
      {
         Elev = elev;
         Azi = azi;
         HasPosition = true;
      }

      public void SetSNR(double value)
      {
         snr = value;
         Flags |= SVInfoFlags.HasSNR;
      }

      public void SetSNRL2(double value)
      {
         snrL2 = value;
         Flags |= SVInfoFlags.HasSNRL2;
      }
   }

   public class GPSSVInfo : SVInfo<PRN>, IGPSSVInfo
   {
      public GPSSVInfo(PRN prn) : base(prn) { }
      public GPSSVInfo(ISVInfo<PRN> sv) : base(sv) { }
      public PRN PRN { get { return Ident; } }
   }

   public class GlonassSVInfo : SVInfo<Slot>, IGlonassSVInfo
   {
      public GlonassSVInfo(Slot slot) : base(slot) { }
      public GlonassSVInfo(ISVInfo<Slot> sv) : base(sv) { }
      public Slot Slot { get { return Ident; } }
   }

   /// <summary>
   /// The satellites of one system, in the order they were added.
   /// </summary>
   public class SVInfoSet<TId>
   {
      /// <summary>
      /// Protected so that the typed subclasses can cast the entries in their GetSV. Entries added
      /// to a GPS or GLONASS set must therefore implement the matching typed interface.
      /// </summary>
      protected List<ISVInfo<TId>> svs = new List<ISVInfo<TId>>();

      public int NmrSV { get { return svs.Count; } }
      public ISVInfo<TId> GetSV(int index) { return svs[index]; }

      /// <summary>
      /// Index of the satellite, or -1.
      /// </summary>
      public int Find(TId ident)
      {
         // Returns the first match. Add does not reject duplicates, so any later record with the
         // same ident is not found.
         return svs.FindIndex(s => EqualityComparer<TId>.Default.Equals(s.Ident, ident));
      }

      public void Add(ISVInfo<TId> sv) { svs.Add(sv); }
      public void Clear() { svs.Clear(); }
   }

   public interface IGPSSVInfoSet
   {
      int NmrSV { get; }
      IGPSSVInfo GetSV(int index);
      int Find(PRN prn);
   }

   public interface IGlonassSVInfoSet
   {
      int NmrSV { get; }
      IGlonassSVInfo GetSV(int index);
      int Find(Slot slot);
   }

   public class GPSSVInfoSet : SVInfoSet<PRN>, IGPSSVInfoSet
   {
      /// <summary>
      /// Hides the base GetSV rather than overriding it. Through an SVInfoSet&lt;PRN&gt; reference,
      /// the untyped base version is called.
      /// </summary>
      public new IGPSSVInfo GetSV(int index) { return (IGPSSVInfo)svs[index]; }
   }

   public class GlonassSVInfoSet : SVInfoSet<Slot>, IGlonassSVInfoSet
   {
      public new IGlonassSVInfo GetSV(int index) { return (IGlonassSVInfo)svs[index]; }
   }

   /// <summary>
   /// The satellites in view: GPS by PRN, GLONASS by slot, any other system by its number.
   /// </summary>
   public interface IConstellation
   {
      IGPSSVInfoSet GPS { get; }
      IGlonassSVInfoSet Glonass { get; }
      SVInfoSet<int> Other { get; }
   }

   /// <summary>
   /// Exposes GPS and GLONASS through read-only interfaces, but Other returns the set itself, so
   /// callers can Add to it or Clear it.
   /// </summary>
   public class Constellation : IConstellation, IRegularClass<Constellation>
   {
      GPSSVInfoSet gps = new GPSSVInfoSet();
      GlonassSVInfoSet glonass = new GlonassSVInfoSet();
      SVInfoSet<int> other = new SVInfoSet<int>();

      public Constellation()
      {
      }

      public Constellation(IConstellation constellation)
      {
         Copy(constellation);
      }

      public IGPSSVInfoSet GPS { get { return gps; } }
      public IGlonassSVInfoSet Glonass { get { return glonass; } }
      public SVInfoSet<int> Other { get { return other; } }

      /// <summary>
      /// Clears HasSNR and HasSNRL2 from the caller's flags, so those bits reflect only SetSNR
      /// calls made afterwards. For example, flags 5 (HasSNR with UsedInPositionFix) become 4, and
      /// HasSNR stays false until SetSNR.
      /// </summary>
      static T Make<T, TId>(T sv, SAngle elev, SAngle azi, SVInfoFlags flags) where T : SVInfo<TId>
      {
         sv.SetPosition(elev, azi);
         sv.Flags = flags & ~(SVInfoFlags.HasSNR | SVInfoFlags.HasSNRL2);
         return sv;
      }

      public void AddSV(PRN prn, SAngle elev, SAngle azi, SVInfoFlags flags)
      {
         gps.Add(Make<GPSSVInfo, PRN>(new GPSSVInfo(prn), elev, azi, flags));
      }

      /// <summary>
      /// The SNR is taken only when flags say HasSNR, or when it is positive.
      /// </summary>
      public void AddSV(PRN prn, SAngle elev, SAngle azi, double snr, SVInfoFlags flags)
      {
         GPSSVInfo sv = Make<GPSSVInfo, PRN>(new GPSSVInfo(prn), elev, azi, flags);
         // The SNR is kept when it is flagged or positive. A value of 0 with HasSNR gives a
         // tracked SV with SNR 0; a value of 0 or below without the flag leaves it untracked.
         if ((flags & SVInfoFlags.HasSNR) != 0 || snr > 0) sv.SetSNR(snr);
         gps.Add(sv);
      }

      public void AddSV(PRN prn, SAngle elev, SAngle azi, double snrL1, double snrL2, SVInfoFlags flags)
      {
         GPSSVInfo sv = Make<GPSSVInfo, PRN>(new GPSSVInfo(prn), elev, azi, flags);
         // Both values are set unconditionally, so the SV counts as tracked on both bands even
         // when they are zero.
         sv.SetSNR(snrL1);
         sv.SetSNRL2(snrL2);
         gps.Add(sv);
      }

      public void AddSV(Slot slot, SAngle elev, SAngle azi, SVInfoFlags flags)
      {
         glonass.Add(Make<GlonassSVInfo, Slot>(new GlonassSVInfo(slot), elev, azi, flags));
      }

      public void AddSV(Slot slot, SAngle elev, SAngle azi, double snr, SVInfoFlags flags)
      {
         GlonassSVInfo sv = Make<GlonassSVInfo, Slot>(new GlonassSVInfo(slot), elev, azi, flags);
         if ((flags & SVInfoFlags.HasSNR) != 0 || snr > 0) sv.SetSNR(snr);
         glonass.Add(sv);
      }

      public void AddSV(Slot slot, SAngle elev, SAngle azi, double snrL1, double snrL2, SVInfoFlags flags)
      {
         GlonassSVInfo sv = Make<GlonassSVInfo, Slot>(new GlonassSVInfo(slot), elev, azi, flags);
         sv.SetSNR(snrL1);
         sv.SetSNRL2(snrL2);
         glonass.Add(sv);
      }

      /// <summary>
      /// Other systems have only this single-band overload, with the same SNR rule as the GPS one.
      /// </summary>
      public void AddSV(int ident, SAngle elev, SAngle azi, double snr, SVInfoFlags flags)
      {
         SVInfo<int> sv = Make<SVInfo<int>, int>(new SVInfo<int>(ident), elev, azi, flags);
         if ((flags & SVInfoFlags.HasSNR) != 0 || snr > 0) sv.SetSNR(snr);
         other.Add(sv);
      }

      #region IRegularClass

      public Constellation CreateDefault() { return new Constellation(); }

      /// <summary>
      /// Same as Clear: all three sets become empty.
      /// </summary>
      public void SetToDefault()
      {
         Clear();
      }

      public void Clear()
      {
         gps.Clear();
         glonass.Clear();
         other.Clear();
      }

      public void Copy(Constellation t) { Copy((IConstellation)t); }

      /// <summary>
      /// Takes copies of the other's satellites.
      /// </summary>
      public void Copy(IConstellation t)
      {
         // Clears first, so copying from null leaves an empty constellation.
         SetToDefault();
         if (t == null) return;
         // Each record is copied into a new object, so the two constellations share no SVInfo
         // instances and later Flags changes stay separate.
         for (int i = 0; i < t.GPS.NmrSV; i++) gps.Add(new GPSSVInfo(t.GPS.GetSV(i)));
         for (int i = 0; i < t.Glonass.NmrSV; i++) glonass.Add(new GlonassSVInfo(t.Glonass.GetSV(i)));
         // An IConstellation's Other set may be null and is then skipped.
         if (t.Other != null)
            for (int i = 0; i < t.Other.NmrSV; i++) other.Add(new SVInfo<int>(t.Other.GetSV(i)));
      }

      /// <summary>
      /// A copy through Copy, so the clone holds its own SVInfo records.
      /// </summary>
      public Constellation Clone() { return new Constellation(this); }
      object ICloneable.Clone() { return Clone(); }

      #endregion
   }

   /// <summary>
   /// Dilution of precision; IsValid once set.
   /// </summary>
   public class DOP
   {
      public DOP()
      {
         Reset();
      }

      public bool IsValid { get; private set; }
      /// <summary>
      /// True when only HDOP is known (e.g. from GGA).
      /// </summary>
      public bool IsHDOPOnly { get; private set; }
      public double GDOP { get; private set; }
      public double PDOP { get; private set; }
      public double HDOP { get; private set; }
      public double VDOP { get; private set; }
      public double TDOP { get; private set; }

      public void Reset()
      {
         IsValid = IsHDOPOnly = false;
         GDOP = PDOP = HDOP = VDOP = TDOP = 0;
      }

      public void Set(double gdop, double pdop, double hdop, double vdop, double tdop)
      {
         GDOP = gdop; PDOP = pdop; HDOP = hdop; VDOP = vdop; TDOP = tdop;
         IsValid = true;
         IsHDOPOnly = false;
      }

      /// <summary>
      /// Resets first, so every other DOP value goes to 0. For example, Set(1.2, true) gives HDOP
      /// 1.2, PDOP 0, IsValid true and IsHDOPOnly true.
      /// </summary>
      public void Set(double hdop, bool hdopOnly)
      {
         Reset();
         HDOP = hdop;
         IsValid = true;
         IsHDOPOnly = hdopOnly;
      }

      /// <summary>
      /// Takes the validity flags along with the values. A null argument throws.
      /// </summary>
      public void Copy(DOP dop)
      {
         GDOP = dop.GDOP; PDOP = dop.PDOP; HDOP = dop.HDOP; VDOP = dop.VDOP; TDOP = dop.TDOP;
         IsValid = dop.IsValid; IsHDOPOnly = dop.IsHDOPOnly;
      }
   }

   /// <summary>
   /// Satellite health as last given by the almanac.
   /// </summary>
   public class SVHealthSet
   {
      Dictionary<int, int> gps = new Dictionary<int, int>();
      Dictionary<int, int> glonass = new Dictionary<int, int>();

      /// <summary>
      /// Both maps are cleared first, so a null almanac leaves them empty and every satellite then
      /// reads healthy. A repeated PRN or slot keeps the last health given.
      /// </summary>
      public void Update(IAlmanac almanac)
      {
         gps.Clear();
         glonass.Clear();
         if (almanac == null) return;
         foreach (IAlmanacGPSSV sv in almanac.SV) gps[sv.PRN.Value] = sv.Health;
         foreach (IAlmanacGlonassSV sv in almanac.GloSV) glonass[sv.Slot.Value] = sv.Health;
      }

      /// <summary>
      /// Healthy unless the almanac gave the satellite a non-zero health; unknown counts as
      /// healthy.
      /// </summary>
      public bool IsHealthy(PRN prn)
      {
         int health;
         return !gps.TryGetValue(prn.Value, out health) || health == 0;
      }

      /// <summary>
      /// GLONASS almanac health is the Cn flag: 1 operable.
      /// </summary>
      public bool IsHealthy(Slot slot)
      {
         int health;
         // A stored Cn of 0 therefore reads unhealthy, the opposite of the GPS rule above, where 0
         // is healthy.
         return !glonass.TryGetValue(slot.Value, out health) || health == 1;
      }
   }

   /// <summary>
   /// A source of GPS time.
   /// </summary>
   public interface IGPSTimer
   {
   }
}
