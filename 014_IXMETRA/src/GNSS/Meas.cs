/*
 * Models one epoch of raw GNSS observations and the signals they come from. A signal measurement,
 * GNSSMeas and its per-system subclasses, carries optional range, phase, Doppler, SNR, lock time
 * and slip values, each with a flag raised by its setter. Measurement sets gather these per
 * satellite and signal: PRNMeasSet serves GPS, Galileo, BeiDou and QZSS through a factory for the
 * measurement type, GlonassMeasSet serves GLONASS slots, and GNSSMeasSet holds one set per system.
 * Each set keeps both a per-satellite view and a flat list of all measurements in the order they
 * were filed.
 */
using System;
using System.Collections.Generic;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// A GPS-type signal: C/A and P(Y) on L1, P(Y) on L2.
   /// </summary>
   public sealed class GPSFreqy
   {
      public const double SpeedOfLight = 299792458.0;

      /// <summary>
      /// The constructor is private, so these three are the only instances; CA and L1 share a
      /// carrier but are distinct objects, and the code here tells them apart by reference.
      /// </summary>
      public static readonly GPSFreqy CA = new GPSFreqy("CA", 1575.42e6);
      public static readonly GPSFreqy L1 = new GPSFreqy("L1", 1575.42e6);
      public static readonly GPSFreqy L2 = new GPSFreqy("L2", 1227.60e6);

      GPSFreqy(string name, double freq)
      {
         Name = name;
         Freq = freq;
      }

      public string Name { get; private set; }
      /// <summary>
      /// Carrier frequency, Hz.
      /// </summary>
      public double Freq { get; private set; }
      /// <summary>
      /// Carrier wavelength, metres.
      /// </summary>
      public double WaveLength { get { return SpeedOfLight / Freq; } }

      public override string ToString() { return Name; }
   }

   /// <summary>
   /// A GLONASS signal; its carrier depends on the satellite's frequency channel k
   /// (L1 1602 + 0.5625k MHz, L2 1246 + 0.4375k MHz).
   /// </summary>
   public sealed class GlonassFrequency
   {
      /// <summary>
      /// Unlike GPSFreqy, a public constructor can make further instances, which is why Equals
      /// compares by name.
      /// </summary>
      public static readonly GlonassFrequency CA = new GlonassFrequency("CA", 1602e6, 0.5625e6);
      public static readonly GlonassFrequency L1 = new GlonassFrequency("L1", 1602e6, 0.5625e6);
      public static readonly GlonassFrequency L2 = new GlonassFrequency("L2", 1246e6, 0.4375e6);

      double baseFreq;
      double step;

      /// <summary>
      /// Builds a CA signal that Equals treats as the same as the CA field.
      /// </summary>
      public GlonassFrequency()
         : this("CA", 1602e6, 0.5625e6)
      {
      }

      GlonassFrequency(string name, double _baseFreq, double _step)
      {
         Name = name;
         baseFreq = _baseFreq;
         step = _step;
      }

      public string Name { get; private set; }

      /// <summary>
      /// Example: channel -7 on L1 gives 1602e6 - 7 × 0.5625e6 = 1598.0625 MHz; channel 6 on L2
      /// gives 1246e6 + 6 × 0.4375e6 = 1248.625 MHz.
      /// </summary>
      public double CalcFreq(int channel) { return baseFreq + channel * step; }

      /// <summary>
      /// Wavelength at the channel's carrier, for example about 0.1871 m for L1 channel 0.
      /// </summary>
      public double CalcWaveLength(int channel) { return GPSFreqy.SpeedOfLight / CalcFreq(channel); }

      /// <summary>
      /// Only the name counts, so base frequency and step play no part; GetHashCode hashes the same
      /// name to stay consistent with this.
      /// </summary>
      public override bool Equals(object obj)
      {
         GlonassFrequency f = obj as GlonassFrequency;
         return !ReferenceEquals(f, null) && f.Name == Name;
      }

      public override int GetHashCode() { return Name.GetHashCode(); }

      public override string ToString() { return Name; }
   }

   /// <summary>
   /// Whether the carrier phase has slipped since the last epoch.
   /// </summary>
   public sealed class CycleSlip
   {
      /// <summary>
      /// Private constructor: these three are the only states.
      /// </summary>
      public static readonly CycleSlip NoSlip = new CycleSlip("NoSlip");
      public static readonly CycleSlip PossibleSlip = new CycleSlip("PossibleSlip");
      public static readonly CycleSlip CarrierSlip = new CycleSlip("CarrierSlip");

      // Other names under which the same states are known.
      public static readonly CycleSlip No = NoSlip;
      /// <summary>
      /// The aliases are the very same objects as NoSlip and CarrierSlip, so a reference comparison
      /// of No with NoSlip is true; PossibleSlip has no alias.
      /// </summary>
      public static readonly CycleSlip noCycleSlip = NoSlip;
      public static readonly CycleSlip Yes = CarrierSlip;
      public static readonly CycleSlip newCycleSlip = CarrierSlip;

      string name;

      CycleSlip(string _name) { name = _name; }

      public override string ToString() { return name; }
   }

   /// <summary>
   /// One signal's observables; each has a has-flag that its setter raises.
   /// </summary>
   public interface IGNSSMeas
   {
      bool HasRange { get; }
      QValue Range { get; }
      bool HasSmoothRange { get; }
      QValue SmoothRange { get; }
      bool HasPhase { get; }
      QValue Phase { get; }
      bool HasDoppler { get; }
      QValue Doppler { get; }
      bool HasSNR { get; }
      double SNR { get; }
      bool HasLockTime { get; }
      double LockTime { get; }
      bool HasCycleSlip { get; }
      CycleSlip CycleSlip { get; }
   }

   public interface IGPSMeas : IGNSSMeas
   {
      PRN PRN { get; }
      GPSFreqy Freqy { get; }
   }

   public interface IGlonassMeas : IGNSSMeas
   {
      Slot Slot { get; }
      GlonassFrequency Frequency { get; }
      int Channel { get; }
   }

   public class GNSSMeas : IGNSSMeas
   {
      /// <summary>
      /// Each value stays at its field default until its setter runs; the matching Has flag is the
      /// only sign it was set, and nothing here clears it.
      /// </summary>
      QValue range, smoothRange, phase, doppler;
      double snr, lockTime;
      CycleSlip cycleSlip;

      public bool HasRange { get; private set; }
      /// <summary>
      /// Pseudorange, metres.
      /// </summary>
      public QValue Range { get { return range; } }
      public bool HasSmoothRange { get; private set; }
      public QValue SmoothRange { get { return smoothRange; } }
      public bool HasPhase { get; private set; }
      /// <summary>
      /// Carrier phase, cycles.
      /// </summary>
      public QValue Phase { get { return phase; } }
      public bool HasDoppler { get; private set; }
      /// <summary>
      /// Doppler, Hz.
      /// </summary>
      public QValue Doppler { get { return doppler; } }
      public bool HasSNR { get; private set; }
      /// <summary>
      /// C/N0, dB-Hz.
      /// </summary>
      public double SNR { get { return snr; } }
      public bool HasLockTime { get; private set; }
      /// <summary>
      /// Time the carrier has been tracked without a slip, seconds.
      /// </summary>
      public double LockTime { get { return lockTime; } }
      public bool HasCycleSlip { get; private set; }
      public CycleSlip CycleSlip { get { return cycleSlip; } }

      /// <summary>
      /// The double overloads wrap the value in a QValue and defer to the QValue setter, which
      /// raises the flag.
      /// </summary>
      public void SetRange(double value) { SetRange(new QValue(value)); }
      public void SetRange(QValue value) { range = value; HasRange = true; }
      public void SetSmoothRange(double value) { SetSmoothRange(new QValue(value)); }
      public void SetSmoothRange(QValue value) { smoothRange = value; HasSmoothRange = true; }
      public void SetPhase(double value) { SetPhase(new QValue(value)); }
      public void SetPhase(QValue value) { phase = value; HasPhase = true; }
      public void SetDoppler(double value) { SetDoppler(new QValue(value)); }
      public void SetDoppler(QValue value) { doppler = value; HasDoppler = true; }
      public void SetSNR(double value) { snr = value; HasSNR = true; }
      public void SetLockTime(double value) { lockTime = value; HasLockTime = true; }
      public void SetCycleSlip(CycleSlip value) { cycleSlip = value; HasCycleSlip = true; }
   }

   public class GPSMeas : GNSSMeas, IGPSMeas
   {
      /// <summary>
      /// Defaults to the null PRN on CA.
      /// </summary>
      public GPSMeas()
      {
         PRN = PRN.Null;
         Freqy = GPSFreqy.CA;
      }

      public GPSMeas(PRN prn, GPSFreqy freqy)
      {
         PRN = prn;
         Freqy = freqy;
      }

      public PRN PRN { get; private set; }
      public GPSFreqy Freqy { get; private set; }
   }

   /// <summary>
   /// Galileo, BeiDou and QZSS reuse the GPS signal descriptors; these subclasses give each system
   /// its own measurement type for PRNMeasSet.
   /// </summary>
   public class GalileoMeas : GPSMeas
   {
      public GalileoMeas() { }
      public GalileoMeas(PRN prn, GPSFreqy freqy) : base(prn, freqy) { }
   }

   public class BeidouMeas : GPSMeas
   {
      public BeidouMeas() { }
      public BeidouMeas(PRN prn, GPSFreqy freqy) : base(prn, freqy) { }
   }

   public class QZSSMeas : GPSMeas
   {
      public QZSSMeas() { }
      public QZSSMeas(PRN prn, GPSFreqy freqy) : base(prn, freqy) { }
   }

   public class GlonassMeas : GNSSMeas, IGlonassMeas
   {
      public GlonassMeas(Slot slot, GlonassFrequency frequency, int channel)
      {
         Slot = slot;
         Frequency = frequency;
         Channel = channel;
      }

      public Slot Slot { get; private set; }
      public GlonassFrequency Frequency { get; private set; }
      /// <summary>
      /// Frequency channel number k.
      /// </summary>
      public int Channel { get; private set; }
   }

   /// <summary>
   /// The measurements of one GPS-type satellite at an epoch, by signal, with its elevation and
   /// azimuth when known.
   /// </summary>
   public interface IGPSMeasSV : IGPSSVInfo
   {
      bool HasCA { get; }
      bool HasL1 { get; }
      bool HasL2 { get; }
      IGPSMeas CA { get; }
      IGPSMeas L1 { get; }
      IGPSMeas L2 { get; }
   }

   public interface IGlonassMeasSV : IGlonassSVInfo
   {
      bool HasInfo { get; }
      bool HasCA { get; }
      bool HasL1 { get; }
      bool HasL2 { get; }
      IGlonassMeas CA { get; }
      IGlonassMeas L1 { get; }
      IGlonassMeas L2 { get; }
   }

   /// <summary>
   /// The satellites of an epoch in the order they were added.
   /// </summary>
   public interface IGPSMeasSVList
   {
      int Count { get; }
      IGPSMeasSV this[int index] { get; }
      int NmrSV { get; }
      IGPSMeasSV GetSV(int index);
      /// <summary>
      /// Index of the satellite, or -1.
      /// </summary>
      int Find(PRN prn);
   }

   public interface IGlonassMeasSVList
   {
      int NmrSV { get; }
      IGlonassMeasSV GetSV(int index);
      int Find(Slot slot);
   }

   /// <summary>
   /// GPS-type signal measurements in the order they were added.
   /// </summary>
   public interface IGPSMeasList : IEnumerable<IGPSMeas>
   {
      int Count { get; }
      IGPSMeas this[int index] { get; }
   }

   /// <summary>
   /// Deriving from List supplies the Count, indexer and enumeration that IGPSMeasList asks for.
   /// </summary>
   public class GPSMeasList : List<IGPSMeas>, IGPSMeasList
   {
   }

   public interface IGPSMeasSet
   {
      GPSTime GPSTime { get; }
      GPSTime Time { get; }
      IGPSMeasSVList SV { get; }
      /// <summary>
      /// Every signal measurement of the epoch.
      /// </summary>
      IGPSMeasList All { get; }
      /// <summary>
      /// The measurements of the epoch on one signal (C/A, L1 P).
      /// </summary>
      bool HasCA { get; }
      IGPSMeasList CA { get; }
      bool HasL1 { get; }
      IGPSMeasList L1 { get; }
   }

   public interface IGlonassMeasSet
   {
      GPSTime GPSTime { get; }
      GPSTime Time { get; }
      IGlonassMeasSVList SV { get; }
      IList<IGlonassMeas> All { get; }
   }

   public interface IGNSSMeasSet
   {
      GPSTime Time { get; }
      IGPSMeasSet GPS { get; }
      IGlonassMeasSet Glonass { get; }
      IGPSMeasSet Galileo { get; }
      IGPSMeasSet Beidou { get; }
      IGPSMeasSet QZSS { get; }
   }

   public delegate void GNSSMeasSetHandler(IGNSSMeasSet meas);

   /// <summary>
   /// A satellite of a measurement epoch. Its SNR is that of its C/A (or else L1) signal, its
   /// L2 SNR that of L2.
   /// </summary>
   public class GPSMeasSV : GPSSVInfo, IGPSMeasSV
   {
      public GPSMeasSV(PRN prn) : base(prn) { }

      public GPSMeas CAMeas { get; internal set; }
      public GPSMeas L1Meas { get; internal set; }
      public GPSMeas L2Meas { get; internal set; }

      public bool HasCA { get { return CAMeas != null; } }
      public bool HasL1 { get { return L1Meas != null; } }
      public bool HasL2 { get { return L2Meas != null; } }
      public IGPSMeas CA { get { return CAMeas; } }
      public IGPSMeas L1 { get { return L1Meas; } }
      public IGPSMeas L2 { get { return L2Meas; } }

      /// <summary>
      /// Prefers CA when it carries an SNR, otherwise L1 whatever its state. Example: CA without
      /// SNR and L1 at 45 gives SNR 45; CA at 40 and L1 at 45 gives 40; neither present gives
      /// HasSNR false and SNR 0.
      /// </summary>
      GPSMeas L1Signal { get { return (CAMeas != null && CAMeas.HasSNR) ? CAMeas : L1Meas; } }

      public override bool HasSNR { get { return L1Signal != null && L1Signal.HasSNR; } }
      public override double SNR { get { return HasSNR ? L1Signal.SNR : 0; } }
      public override bool HasSNRL2 { get { return L2Meas != null && L2Meas.HasSNR; } }
      public override double SNR_L2 { get { return HasSNRL2 ? L2Meas.SNR : 0; } }
   }

   public class GlonassMeasSV : GlonassSVInfo, IGlonassMeasSV
   {
      public GlonassMeasSV(Slot slot) : base(slot) { }

      public bool HasInfo { get { return HasPosition; } }

      /// <summary>
      /// Internal so that GlonassMeasSet.AddMeas can file into them directly.
      /// </summary>
      internal GlonassMeas caMeas, l1Meas, l2Meas;

      public bool HasCA { get { return caMeas != null; } }
      public bool HasL1 { get { return l1Meas != null; } }
      public bool HasL2 { get { return l2Meas != null; } }
      public IGlonassMeas CA { get { return caMeas; } }
      public IGlonassMeas L1 { get { return l1Meas; } }
      public IGlonassMeas L2 { get { return l2Meas; } }

      /// <summary>
      /// Same choice as GPSMeasSV: CA when it has an SNR, otherwise L1.
      /// </summary>
      GlonassMeas L1Signal { get { return (caMeas != null && caMeas.HasSNR) ? caMeas : l1Meas; } }

      public override bool HasSNR { get { return L1Signal != null && L1Signal.HasSNR; } }
      public override double SNR { get { return HasSNR ? L1Signal.SNR : 0; } }
      public override bool HasSNRL2 { get { return l2Meas != null && l2Meas.HasSNR; } }
      public override double SNR_L2 { get { return HasSNRL2 ? l2Meas.SNR : 0; } }
   }

   /// <summary>
   /// An epoch of measurements of a PRN-numbered system; AddMeas gives the measurement of a
   /// satellite's signal, making it on first use.
   /// </summary>
   public class PRNMeasSet<TMeas> : IGPSMeasSet, IGPSMeasSVList where TMeas : GPSMeas
   {
      /// <summary>
      /// svs keeps satellites in the order first seen; all keeps every measurement once, in
      /// creation order, across all satellites.
      /// </summary>
      GPSTime time = new GPSTime();
      List<GPSMeasSV> svs = new List<GPSMeasSV>();
      GPSMeasList all = new GPSMeasList();
      /// <summary>
      /// Factory supplied by each subclass so that AddMeas makes the system's own measurement type.
      /// </summary>
      Func<PRN, GPSFreqy, TMeas> create;

      protected PRNMeasSet(Func<PRN, GPSFreqy, TMeas> _create)
      {
         create = _create;
      }

      public GPSTime GPSTime { get { return time; } }
      public GPSTime Time { get { return time; } }
      /// <summary>
      /// Stores a new GPSTime built from the argument, not the caller's object.
      /// </summary>
      public void SetTime(GPSTime _time) { time = new GPSTime(_time); }

      public IGPSMeasSVList SV { get { return this; } }
      public IGPSMeasList All { get { return all; } }

      /// <summary>
      /// Builds a fresh list on every call, matching the signal by reference so CA and L1 never
      /// mix; a list already handed out does not see later additions.
      /// </summary>
      GPSMeasList Of(GPSFreqy freqy)
      {
         GPSMeasList list = new GPSMeasList();
         foreach (IGPSMeas m in all)
            if (m.Freqy == freqy) list.Add(m);
         return list;
      }

      /// <summary>
      /// Each access scans all measurements.
      /// </summary>
      public bool HasCA { get { return all.Exists(m => m.Freqy == GPSFreqy.CA); } }
      public IGPSMeasList CA { get { return Of(GPSFreqy.CA); } }
      public bool HasL1 { get { return all.Exists(m => m.Freqy == GPSFreqy.L1); } }
      public IGPSMeasList L1 { get { return Of(GPSFreqy.L1); } }

      /// <summary>
      /// The time is kept; only satellites and measurements are cleared.
      /// </summary>
      public void ResetSVs()
      {
         svs.Clear();
         all.Clear();
      }

      public int Count { get { return svs.Count; } }
      public int NmrSV { get { return svs.Count; } }
      public IGPSMeasSV this[int index] { get { return svs[index]; } }
      public IGPSMeasSV GetSV(int index) { return svs[index]; }

      public int Find(PRN prn)
      {
         return svs.FindIndex(s => s.PRN == prn);
      }

      /// <summary>
      /// Returns the satellite already held, or appends a new one with no measurements.
      /// </summary>
      GPSMeasSV FindOrAdd(PRN prn)
      {
         int i = Find(prn);
         if (i >= 0)
            return svs[i];
         GPSMeasSV sv = new GPSMeasSV(prn);
         svs.Add(sv);
         return sv;
      }

      /// <summary>
      /// Adds a satellite with its elevation and azimuth (or sets them on one already held).
      /// </summary>
      public void AddSV(PRN prn, SAngle elev, SAngle azi)
      {
         // Repeated calls for one PRN update that satellite rather than adding another.
         FindOrAdd(prn).SetPosition(elev, azi);
      }

      /// <summary>
      /// Returns the existing measurement for that satellite and signal if there is one, so
      /// repeated calls fill the same object; only a newly made one is appended to all. Any signal
      /// other than L1 or L2 is filed as CA.
      /// </summary>
      public TMeas AddMeas(PRN prn, GPSFreqy freqy)
      {
         GPSMeasSV sv = FindOrAdd(prn);
         GPSMeas held = freqy == GPSFreqy.L2 ? sv.L2Meas : (freqy == GPSFreqy.L1 ? sv.L1Meas : sv.CAMeas);
         if (held != null)
            return (TMeas)held;
         TMeas meas = create(prn, freqy);
         if (freqy == GPSFreqy.L2) sv.L2Meas = meas;
         else if (freqy == GPSFreqy.L1) sv.L1Meas = meas;
         else sv.CAMeas = meas;
         all.Add(meas);
         return meas;
      }
   }

   public class GPSMeasSet : PRNMeasSet<GPSMeas>
   {
      public GPSMeasSet() : base((p, f) => new GPSMeas(p, f)) { }
   }

   public class GalileoMeasSet : PRNMeasSet<GalileoMeas>
   {
      public GalileoMeasSet() : base((p, f) => new GalileoMeas(p, f)) { }
   }

   public class BeidouMeasSet : PRNMeasSet<BeidouMeas>
   {
      public BeidouMeasSet() : base((p, f) => new BeidouMeas(p, f)) { }
   }

   public class QZSSMeasSet : PRNMeasSet<QZSSMeas>
   {
      public QZSSMeasSet() : base((p, f) => new QZSSMeas(p, f)) { }
   }

   /// <summary>
   /// An epoch of GLONASS measurements. AddFreq makes a measurement for a slot's signal, which
   /// AddMeas then files under the slot.
   /// </summary>
   public class GlonassMeasSet : IGlonassMeasSet, IGlonassMeasSVList
   {
      /// <summary>
      /// Satellites in the order first seen; all in filing order, where a replacement goes to the
      /// end.
      /// </summary>
      GPSTime time = new GPSTime();
      List<GlonassMeasSV> svs = new List<GlonassMeasSV>();
      List<IGlonassMeas> all = new List<IGlonassMeas>();

      public GPSTime GPSTime { get { return time; } }
      public GPSTime Time { get { return time; } }
      public void SetTime(GPSTime _time) { time = new GPSTime(_time); }

      public IGlonassMeasSVList SV { get { return this; } }
      public IList<IGlonassMeas> All { get { return all; } }

      public void ResetSVs()
      {
         svs.Clear();
         all.Clear();
      }

      public int NmrSV { get { return svs.Count; } }
      public IGlonassMeasSV GetSV(int index) { return svs[index]; }
      public int Find(Slot slot) { return svs.FindIndex(s => s.Slot == slot); }

      GlonassMeasSV FindOrAdd(Slot slot)
      {
         int i = Find(slot);
         if (i >= 0)
            return svs[i];
         GlonassMeasSV sv = new GlonassMeasSV(slot);
         svs.Add(sv);
         return sv;
      }

      public void AddSV(Slot slot, SAngle elev, SAngle azi)
      {
         FindOrAdd(slot).SetPosition(elev, azi);
      }

      /// <summary>
      /// Only builds the measurement; it joins the set once passed to AddMeas, so one built here
      /// and never filed is not seen by NmrSV, GetSV or All.
      /// </summary>
      public GlonassMeas AddFreq(Slot slot, GlonassFrequency frequency, int channel)
      {
         return new GlonassMeas(slot, frequency, channel);
      }

      /// <summary>
      /// Files the measurement under its slot and signal, replacing one held for that signal.
      /// </summary>
      public void AddMeas(GlonassMeas meas)
      {
         // Signal matching uses Equals, which compares names, so a GlonassFrequency from the
         // public constructor files as CA, and so does any frequency not named L1 or L2.
         GlonassMeasSV sv = FindOrAdd(meas.Slot);
         GlonassMeas old;
         if (Equals(meas.Frequency, GlonassFrequency.L2)) { old = sv.l2Meas; sv.l2Meas = meas; }
         else if (Equals(meas.Frequency, GlonassFrequency.L1)) { old = sv.l1Meas; sv.l1Meas = meas; }
         else { old = sv.caMeas; sv.caMeas = meas; }
         // The replaced measurement leaves all and the new one goes to the end, so all holds each
         // filed measurement once.
         if (old != null)
            all.Remove(old);
         all.Add(meas);
      }
   }

   /// <summary>
   /// The measurement sets of all systems at one epoch.
   /// </summary>
   public class GNSSMeasSet : IGNSSMeasSet
   {
      /// <summary>
      /// Each system starts with its own empty set; the setters below can swap any of them out.
      /// </summary>
      public GNSSMeasSet()
      {
         GPSSet = new GPSMeasSet();
         GlonassSet = new GlonassMeasSet();
         GalileoSet = new GalileoMeasSet();
         BeidouSet = new BeidouMeasSet();
         QZSSSet = new QZSSMeasSet();
      }

      public GPSMeasSet GPSSet { get; set; }
      public GlonassMeasSet GlonassSet { get; set; }
      public GalileoMeasSet GalileoSet { get; set; }
      public BeidouMeasSet BeidouSet { get; set; }
      public QZSSMeasSet QZSSSet { get; set; }

      /// <summary>
      /// The epoch time is the GPS set's, whatever the other sets hold.
      /// </summary>
      public GPSTime Time { get { return GPSSet.Time; } }
      public IGPSMeasSet GPS { get { return GPSSet; } }
      public IGlonassMeasSet Glonass { get { return GlonassSet; } }
      public IGPSMeasSet Galileo { get { return GalileoSet; } }
      public IGPSMeasSet Beidou { get { return BeidouSet; } }
      public IGPSMeasSet QZSS { get { return QZSSSet; } }
   }
}
