/*
 * Holds GPS and GLONASS almanac entries along with GPS ionosphere and UTC parameters, computes
 * satellite ECEF positions from those entries, and stores everything in a versioned binary layout.
 * Almanac keeps one list per constellation, sorted by PRN or slot. UpdateSV and UpdateGlonassSV
 * insert into or replace within those lists, and each update raises Changed with an AlmanacElement
 * naming what changed. AlmanacCalculator looks up an entry and delegates to that entry's
 * CalculatePosn, which writes into an ECEF supplied by the caller. Every WriteTo writes its fields
 * in exactly the order its ReadFrom reads them, so both sides of a pair must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// Ionosphere parameters of the GPS navigation message (Klobuchar model).
   /// </summary>
   public interface IGPSIono
   {
      GPSTime ToI { get; }
      double Alpha0 { get; }
      double Alpha1 { get; }
      double Alpha2 { get; }
      double Alpha3 { get; }
      double Beta0 { get; }
      double Beta1 { get; }
      double Beta2 { get; }
      double Beta3 { get; }
   }

   /// <summary>
   /// A mutable holder for the eight Klobuchar coefficients. Almanac.UpdateIono stores the instance
   /// itself, so later edits to it show through the almanac.
   /// </summary>
   public class GPSIono : IGPSIono
   {
      public GPSIono()
      {
         ToI = new GPSTime();
      }

      public GPSTime ToI { get; set; }
      public double Alpha0 { get; set; }
      public double Alpha1 { get; set; }
      public double Alpha2 { get; set; }
      public double Alpha3 { get; set; }
      public double Beta0 { get; set; }
      public double Beta1 { get; set; }
      public double Beta2 { get; set; }
      public double Beta3 { get; set; }

      /// <summary>
      /// Layout: the issue time (week, seconds), then Alpha0 to Alpha3 and Beta0 to Beta3 as
      /// doubles. ReadFrom must keep this order.
      /// </summary>
      internal void WriteTo(BinaryWriter writer)
      {
         Almanac.WriteTime(writer, ToI);
         foreach (double v in new[] { Alpha0, Alpha1, Alpha2, Alpha3, Beta0, Beta1, Beta2, Beta3 })
            writer.Write(v);
      }

      internal void ReadFrom(BinaryReader reader)
      {
         ToI = Almanac.ReadTime(reader);
         Alpha0 = reader.ReadDouble(); Alpha1 = reader.ReadDouble(); Alpha2 = reader.ReadDouble(); Alpha3 = reader.ReadDouble();
         Beta0 = reader.ReadDouble(); Beta1 = reader.ReadDouble(); Beta2 = reader.ReadDouble(); Beta3 = reader.ReadDouble();
      }
   }

   /// <summary>
   /// GPS to UTC parameters of the navigation message (IS-GPS-200 20.3.3.5.2.4).
   /// </summary>
   public class UTC
   {
      public UTC()
      {
         ToI = new GPSTime();
      }

      public GPSTime ToI { get; set; }
      /// <summary>
      /// Constant term of the GPS-UTC polynomial, seconds.
      /// </summary>
      public double A0 { get; set; }
      /// <summary>
      /// First order term, s/s.
      /// </summary>
      public double A1 { get; set; }
      /// <summary>
      /// Leap seconds in force, seconds.
      /// </summary>
      public int DtLS { get; set; }
      /// <summary>
      /// Reference time of the polynomial, seconds of week.
      /// </summary>
      public double ToT { get; set; }
      /// <summary>
      /// Week number paired with ToT. CalcOffset measures elapsed time from this week and ToT
      /// together.
      /// </summary>
      public int WnT { get; set; }
      /// <summary>
      /// Week and day of the next leap second.
      /// </summary>
      public int WnLSF { get; set; }
      public int Dn { get; set; }
      public int DtLSF { get; set; }

      /// <summary>
      /// GPS minus UTC at a time, seconds: ΔtLS + A0 + A1 (t - tot) (valid away from a leap).
      /// </summary>
      public double CalcOffset(GPSTime t)
      {
         // Elapsed seconds since the polynomial reference time; whole weeks are folded in as well.
         // Example: same week as WnT, ToT = 0, t.Seconds = 3600 gives dt = 3600. With DtLS = 18,
         // A0 = 1e-9 and A1 = 1e-12, the offset is 18 + 1e-9 + 3.6e-9 seconds.
         double dt = (t.Week - WnT) * GPSTime.SecondsPerWeek + (t.Seconds - ToT);
         return DtLS + A0 + A1 * dt;
      }

      /// <summary>
      /// A0, A1 and ToT are doubles while DtLS and the three leap fields are Int32. ReadFrom reads
      /// each with the matching type in this same order.
      /// </summary>
      internal void WriteTo(BinaryWriter writer)
      {
         Almanac.WriteTime(writer, ToI);
         writer.Write(A0); writer.Write(A1); writer.Write(DtLS); writer.Write(ToT);
         writer.Write(WnT); writer.Write(WnLSF); writer.Write(Dn); writer.Write(DtLSF);
      }

      internal void ReadFrom(BinaryReader reader)
      {
         ToI = Almanac.ReadTime(reader);
         A0 = reader.ReadDouble(); A1 = reader.ReadDouble(); DtLS = reader.ReadInt32(); ToT = reader.ReadDouble();
         WnT = reader.ReadInt32(); WnLSF = reader.ReadInt32(); Dn = reader.ReadInt32(); DtLSF = reader.ReadInt32();
      }
   }

   public interface IAlmanacGPSSV
   {
      PRN PRN { get; }
      GPSTime ToA { get; }
      GPSTime ToI { get; }
      int Health { get; }
      double Eccent { get; }
      SAngle I0 { get; }
      SAngle OmegaDot { get; }
      double RootA { get; }
      SAngle Omega0 { get; }
      SAngle Omega { get; }
      SAngle M0 { get; }
      double Af0 { get; }
      double Af1 { get; }
      /// <summary>
      /// Fills posn and returns true, or returns false when the entry cannot give an orbit.
      /// </summary>
      bool CalculatePosn(GPSTime t, ECEF posn);
   }

   public interface IAlmanacGlonassSV
   {
      Slot Slot { get; }
      int Channel { get; }
      GPSTime ToI { get; }
      int Health { get; }
      int DNA { get; }
      SAngle Lambda { get; }
      double TLambda { get; }
      SAngle DeltaI { get; }
      double DeltaDrac { get; }
      double DeltaDracDot { get; }
      double Eccent { get; }
      SAngle Perigee { get; }
      double TauN { get; }
      bool CalculatePosn(GPSTime t, ECEF posn);
   }

   public interface IAlmanacGPSSVSet : IEnumerable<IAlmanacGPSSV>
   {
      int NmrSV { get; }
      IList<IAlmanacGPSSV> SVs { get; }
   }

   public interface IAlmanacGlonassSVSet : IEnumerable<IAlmanacGlonassSV>
   {
      int NmrSV { get; }
      IList<IAlmanacGlonassSV> SVs { get; }
   }

   /// <summary>
   /// Lookups by PRN or slot return null when there is no entry. Almanac implements them by a
   /// linear scan.
   /// </summary>
   public interface IAlmanac : IFlattenable
   {
      IAlmanacGPSSVSet SV { get; }
      IAlmanacGlonassSVSet GloSV { get; }
      IGPSIono Iono { get; }
      UTC UTC { get; }
      bool ContainsGPSSV(PRN prn);
      bool ContainsGloSV(Slot slot);
      IAlmanacGPSSV FindGPSSV(PRN prn);
      IAlmanacGlonassSV FindGloSV(Slot slot);
   }

   /// <summary>
   /// The almanac orbit of a GPS satellite (IS-GPS-200 20.3.3.5.1.2).
   /// </summary>
   public class AlmanacGPSSV : IAlmanacGPSSV
   {
      /// <summary>
      /// Starts as an empty entry: a null PRN, zero angles and RootA 0. CalculatePosn refuses such
      /// an entry because its semi-major axis is zero.
      /// </summary>
      public AlmanacGPSSV()
      {
         PRN = PRN.Null;
         ToA = new GPSTime();
         ToI = new GPSTime();
         I0 = OmegaDot = Omega0 = Omega = M0 = SAngle.Zero;
      }

      public PRN PRN { get; set; }
      /// <summary>
      /// Reference time of the almanac.
      /// </summary>
      public GPSTime ToA { get; set; }
      /// <summary>
      /// When it was received.
      /// </summary>
      public GPSTime ToI { get; set; }
      public int Health { get; set; }
      public double Eccent { get; set; }
      public SAngle I0 { get; set; }
      public SAngle OmegaDot { get; set; }
      public double RootA { get; set; }
      public SAngle Omega0 { get; set; }
      public SAngle Omega { get; set; }
      public SAngle M0 { get; set; }
      public double Af0 { get; set; }
      public double Af1 { get; set; }

      /// <summary>
      /// ECEF position at t by the Keplerian almanac orbit; false for an empty entry.
      /// </summary>
      public bool CalculatePosn(GPSTime t, ECEF posn)
      {
         // Semi-major axis from its square root. An empty or corrupt entry with RootA 0 stops here
         // instead of dividing by zero in the mean motion below.
         double a = RootA * RootA;
         if (a <= 0)
            return false;
         // Seconds from the almanac reference time to t. The value is negative when t is earlier
         // than ToA.
         double tk = (t - ToA).TotalSeconds;
         // Mean motion from Kepler's third law, n = sqrt(mu / a³), in radians per second.
         double n = Math.Sqrt(GPSEphemeride.Mu / (a * a * a));
         double mk = M0.AsRadian.Value + n * tk;
         double ek = mk;
         // Solves Kepler's equation E = M + e sin E by fixed-point iteration, starting from E = M.
         // The loop stops once a step moves E by less than 1e-14, or after 30 passes. For the
         // small eccentricities of GNSS orbits this converges within a few passes.
         for (int i = 0; i < 30; i++)
         {
            double next = mk + Eccent * Math.Sin(ek);
            bool done = Math.Abs(next - ek) < 1e-14;
            ek = next;
            if (done) break;
         }
         // True anomaly from the eccentric anomaly. atan2 keeps the result in the correct quadrant
         // over the whole orbit.
         double vk = Math.Atan2(Math.Sqrt(1 - Eccent * Eccent) * Math.Sin(ek), Math.Cos(ek) - Eccent);
         double uk = vk + Omega.AsRadian.Value;
         double rk = a * (1 - Eccent * Math.Cos(ek));
         double ik = I0.AsRadian.Value;
         // Longitude of the ascending node in the rotating Earth frame. The node's own drift
         // counts from ToA, and Earth rotation is removed both since ToA and for ToA.Seconds
         // before it. The clock terms Af0 and Af1 play no part in the position.
         double omegak = Omega0.AsRadian.Value + (OmegaDot.AsRadian.Value - GPSEphemeride.OmegaDotEarth) * tk
            - GPSEphemeride.OmegaDotEarth * ToA.Seconds;
         // Position in the orbital plane. The three lines below rotate it by inclination and node
         // longitude into ECEF, with the result in metres when mu is in m³/s².
         double xp = rk * Math.Cos(uk);
         double yp = rk * Math.Sin(uk);
         posn.X = xp * Math.Cos(omegak) - yp * Math.Cos(ik) * Math.Sin(omegak);
         posn.Y = xp * Math.Sin(omegak) + yp * Math.Cos(ik) * Math.Cos(omegak);
         posn.Z = yp * Math.Sin(ik);
         return true;
      }

      /// <summary>
      /// Layout: PRN, ToA, ToI, then Health (Int32), then Eccent, RootA, Af0 and Af1, then the five
      /// angles in radians. Angles are stored in radians, not in whatever unit the SAngle holds.
      /// </summary>
      internal void WriteTo(BinaryWriter writer)
      {
         PRN.WriteTo(writer);
         Almanac.WriteTime(writer, ToA);
         Almanac.WriteTime(writer, ToI);
         writer.Write(Health); writer.Write(Eccent); writer.Write(RootA); writer.Write(Af0); writer.Write(Af1);
         foreach (SAngle s in new[] { I0, OmegaDot, Omega0, Omega, M0 })
            writer.Write(s.AsRadian.Value);
      }

      /// <summary>
      /// Returns false without touching this entry when the PRN cannot be read. A truncated stream
      /// after that point throws from BinaryReader, which Almanac.ReadFrom catches.
      /// </summary>
      internal bool ReadFrom(BinaryReader reader)
      {
         PRN prn = new PRN();
         if (!prn.ReadFrom(reader))
            return false;
         PRN = prn;
         ToA = Almanac.ReadTime(reader);
         ToI = Almanac.ReadTime(reader);
         Health = reader.ReadInt32(); Eccent = reader.ReadDouble(); RootA = reader.ReadDouble();
         Af0 = reader.ReadDouble(); Af1 = reader.ReadDouble();
         I0 = SAngle.FromRadians(reader.ReadDouble()); OmegaDot = SAngle.FromRadians(reader.ReadDouble());
         Omega0 = SAngle.FromRadians(reader.ReadDouble()); Omega = SAngle.FromRadians(reader.ReadDouble());
         M0 = SAngle.FromRadians(reader.ReadDouble());
         return true;
      }
   }

   /// <summary>
   /// The almanac orbit of a GLONASS satellite (GLONASS ICD 4.5): the Greenwich longitude of the
   /// first ascending node of the day and its time, corrections to the mean inclination (63°)
   /// and draconic period (43200 s), eccentricity and argument of perigee.
   /// </summary>
   public class AlmanacGlonassSV : IAlmanacGlonassSV
   {
      /// <summary>
      /// Constants for the model below: gravitational parameter in m³/s², Earth rotation rate in
      /// rad/s, the J2 zonal coefficient, and equatorial radius in metres.
      /// </summary>
      const double MuGlonass = 398600.4418e9;
      const double OmegaEarth = 7.292115e-5;
      const double J2 = 1.0826257e-3;
      const double Ae = 6378136.0;

      public AlmanacGlonassSV()
      {
         Reset();
      }

      /// <summary>
      /// Returns every field to the empty state used by the constructor. A reset entry has a null
      /// Slot.
      /// </summary>
      public void Reset()
      {
         Slot = Slot.Null;
         ToI = new GPSTime();
         Channel = Health = DNA = 0;
         Lambda = DeltaI = Perigee = SAngle.Zero;
         TLambda = DeltaDrac = DeltaDracDot = Eccent = TauN = 0;
      }

      public Slot Slot { get; set; }
      public int Channel { get; set; }
      /// <summary>
      /// The GPS time of the day the node time TLambda counts from.
      /// </summary>
      public GPSTime ToI { get; set; }
      public int Health { get; set; }
      /// <summary>
      /// Day number of the almanac within the four-year interval.
      /// </summary>
      public int DNA { get; set; }
      public SAngle Lambda { get; set; }
      /// <summary>
      /// Time of the first ascending node within the day, seconds.
      /// </summary>
      public double TLambda { get; set; }
      public SAngle DeltaI { get; set; }
      /// <summary>
      /// Correction to the mean draconic period, seconds.
      /// </summary>
      public double DeltaDrac { get; set; }
      public double DeltaDracDot { get; set; }
      public double Eccent { get; set; }
      public SAngle Perigee { get; set; }
      public double TauN { get; set; }

      /// <summary>
      /// ECEF position at t, first-order secular J2 model: the node drifts and the orbit is
      /// Keplerian within it.
      /// </summary>
      public bool CalculatePosn(GPSTime t, ECEF posn)
      {
         // Nominal draconic period of 43200 s plus its correction. A non-positive period would
         // make the mean motion meaningless, so the method returns false instead.
         double tdr = 43200.0 + DeltaDrac;
         if (tdr <= 0)
            return false;
         // Moscow day start of ToI (UTC+3), in GPS seconds, plus the node time.
         DateTime utc = ToI.UTC;
         // UTC instant of the Moscow midnight that starts ToI's Moscow day. Example: a ToI of
         // 22:30 UTC on day D is 01:30 on D+1 in Moscow; that day starts at D+1 00:00, which is D
         // 21:00 UTC.
         DateTime moscowMidnight = utc.AddHours(3).Date.AddHours(-3);
         GPSTime node = GPSTime.FromUTC(moscowMidnight) + TimeSpan.FromSeconds(TLambda);
         double dt = (t - node).TotalSeconds;

         // Inclination is the nominal 63° converted to radians, plus the almanac correction.
         double i = (63.0 * Math.PI / 180.0) + DeltaI.AsRadian.Value;
         double e = Eccent;
         double w = Perigee.AsRadian.Value;
         // The period grows linearly with the number of revolutions since the node, roughly dt /
         // tdr. DeltaDracDot is the change per revolution.
         double period = tdr + DeltaDracDot * dt / tdr;
         double n = 2 * Math.PI / period;
         // Semi-major axis from the period's mean motion, using Kepler's third law n²a³ = mu.
         double a = Math.Pow(MuGlonass / (n * n), 1.0 / 3.0);
         double p = a * (1 - e * e);
         // Secular J2 regression of the node. It is negative for inclinations below 90°, so the
         // node drifts westward.
         double nodeRate = -1.5 * J2 * n * (Ae / p) * (Ae / p) * Math.Cos(i);

         // Mean anomaly at the node, where the argument of latitude is zero.
         double e0 = 2 * Math.Atan(Math.Sqrt((1 - e) / (1 + e)) * Math.Tan(-w / 2));
         // The node has true anomaly -w, which is converted to eccentric anomaly e0 through the
         // half-angle relation. Kepler's equation then gives the mean anomaly at the node, and
         // n·dt advances it to t.
         double m = e0 - e * Math.Sin(e0) + n * dt;
         double ek = m;
         for (int k = 0; k < 30; k++)
         {
            double next = m + e * Math.Sin(ek);
            bool done = Math.Abs(next - ek) < 1e-14;
            ek = next;
            if (done) break;
         }
         double v = Math.Atan2(Math.Sqrt(1 - e * e) * Math.Sin(ek), Math.Cos(ek) - e);
         double u = v + w;
         double r = a * (1 - e * Math.Cos(ek));
         // Lambda is a Greenwich longitude at the node time, so Earth rotation is subtracted along
         // with the J2 drift. TauN is not used here.
         double omega = Lambda.AsRadian.Value + (nodeRate - OmegaEarth) * dt;

         double xp = r * Math.Cos(u);
         double yp = r * Math.Sin(u);
         posn.X = xp * Math.Cos(omega) - yp * Math.Cos(i) * Math.Sin(omega);
         posn.Y = xp * Math.Sin(omega) + yp * Math.Cos(i) * Math.Cos(omega);
         posn.Z = yp * Math.Sin(i);
         return true;
      }

      /// <summary>
      /// Layout: Slot, ToI, then Channel, Health and DNA as Int32, then five doubles, then Lambda,
      /// DeltaI and Perigee in radians. It mirrors ReadFrom.
      /// </summary>
      internal void WriteTo(BinaryWriter writer)
      {
         Slot.WriteTo(writer);
         Almanac.WriteTime(writer, ToI);
         writer.Write(Channel); writer.Write(Health); writer.Write(DNA);
         writer.Write(TLambda); writer.Write(DeltaDrac); writer.Write(DeltaDracDot); writer.Write(Eccent); writer.Write(TauN);
         writer.Write(Lambda.AsRadian.Value); writer.Write(DeltaI.AsRadian.Value); writer.Write(Perigee.AsRadian.Value);
      }

      /// <summary>
      /// Returns false, leaving this entry as it was, when the slot cannot be read. Later read
      /// failures throw.
      /// </summary>
      internal bool ReadFrom(BinaryReader reader)
      {
         Slot slot = new Slot();
         if (!slot.ReadFrom(reader))
            return false;
         Slot = slot;
         ToI = Almanac.ReadTime(reader);
         Channel = reader.ReadInt32(); Health = reader.ReadInt32(); DNA = reader.ReadInt32();
         TLambda = reader.ReadDouble(); DeltaDrac = reader.ReadDouble(); DeltaDracDot = reader.ReadDouble();
         Eccent = reader.ReadDouble(); TauN = reader.ReadDouble();
         Lambda = SAngle.FromRadians(reader.ReadDouble()); DeltaI = SAngle.FromRadians(reader.ReadDouble());
         Perigee = SAngle.FromRadians(reader.ReadDouble());
         return true;
      }
   }

   /// <summary>
   /// A thin wrapper over a List. SVs hands out the live list, so adding through it directly skips
   /// Almanac's sorted insert and raises no Changed.
   /// </summary>
   public class AlmanacGPSSVSet : IAlmanacGPSSVSet
   {
      List<IAlmanacGPSSV> svs = new List<IAlmanacGPSSV>();

      public int NmrSV { get { return svs.Count; } }
      public IList<IAlmanacGPSSV> SVs { get { return svs; } }
      public IEnumerator<IAlmanacGPSSV> GetEnumerator() { return svs.GetEnumerator(); }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
   }

   public class AlmanacGlonassSVSet : IAlmanacGlonassSVSet
   {
      List<IAlmanacGlonassSV> svs = new List<IAlmanacGlonassSV>();

      public int NmrSV { get { return svs.Count; } }
      public IList<IAlmanacGlonassSV> SVs { get { return svs; } }
      public IEnumerator<IAlmanacGlonassSV> GetEnumerator() { return svs.GetEnumerator(); }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
   }

   /// <summary>
   /// What part of an almanac changed: everything, one GPS PRN or one GLONASS slot. Almanac's
   /// Changed event carries it as ValueArgs&lt;AlmanacElement&gt;.
   /// </summary>
   public class AlmanacElement
   {
      /// <summary>
      /// The shared instance for changes that affect the whole almanac. Its constructor is private,
      /// so IsAll is true only on this object.
      /// </summary>
      public static readonly AlmanacElement All = new AlmanacElement();

      AlmanacElement()
      {
         IsAll = true;
         PRN = PRN.Null;
         Slot = Slot.Null;
      }

      public AlmanacElement(PRN prn)
      {
         IsGPS = true;
         PRN = prn;
         Slot = Slot.Null;
      }

      public AlmanacElement(Slot slot)
      {
         IsGlonass = true;
         PRN = PRN.Null;
         Slot = slot;
      }

      public bool IsAll { get; private set; }
      public bool IsGPS { get; private set; }
      public bool IsGlonass { get; private set; }
      public PRN PRN { get; private set; }
      public Slot Slot { get; private set; }

      public override string ToString()
      {
         return IsAll ? "All" : IsGPS ? "GPS " + PRN : "Glonass " + Slot;
      }
   }

   /// <summary>
   /// Satellite positions from an almanac.
   /// </summary>
   public class AlmanacCalculator
   {
      IAlmanac almanac;

      /// <summary>
      /// The reference is kept as given. Later updates to that almanac are therefore seen by every
      /// call.
      /// </summary>
      public AlmanacCalculator(Almanac _almanac)
      {
         almanac = _almanac;
      }

      /// <summary>
      /// False when the almanac has no entry for the satellite.
      /// </summary>
      public bool CalculatePosn(PRN prn, GPSTime t, ECEF posn)
      {
         // A null almanac or a missing PRN both give false. Otherwise the result is whatever the
         // entry's own CalculatePosn returns.
         IAlmanacGPSSV sv = almanac == null ? null : almanac.FindGPSSV(prn);
         return sv != null && sv.CalculatePosn(t, posn);
      }

      public bool CalculatePosn(Slot slot, GPSTime t, ECEF posn)
      {
         IAlmanacGlonassSV sv = almanac == null ? null : almanac.FindGloSV(slot);
         return sv != null && sv.CalculatePosn(t, posn);
      }
   }

   /// <summary>
   /// GPS and GLONASS almanac entries (one per PRN or slot, in order), with the GPS ionosphere and
   /// UTC parameters. ReadFrom/WriteTo keep it in a file.
   /// </summary>
   public class Almanac : IAlmanac, IFlattenable
   {
      /// <summary>
      /// The first Int32 of the stream. ReadFrom rejects any other value.
      /// </summary>
      const int FormatVersion = 1;

      AlmanacGPSSVSet gps;
      AlmanacGlonassSVSet glonass;
      GPSIono iono;
      UTC utc;

      public event EventHandler Changed;

      public Almanac()
      {
         Reset();
      }

      public void Reset()
      {
         gps = new AlmanacGPSSVSet();
         glonass = new AlmanacGlonassSVSet();
         iono = new GPSIono();
         utc = new UTC();
      }

      public IAlmanacGPSSVSet SV { get { return gps; } }
      public IAlmanacGlonassSVSet GloSV { get { return glonass; } }
      public IGPSIono Iono { get { return iono; } }
      public UTC UTC { get { return utc; } }

      public bool ContainsGPSSV(PRN prn) { return FindGPSSV(prn) != null; }
      public bool ContainsGloSV(Slot slot) { return FindGloSV(slot) != null; }

      /// <summary>
      /// Linear scan in list order that returns the first match, or null. The sorted insert in
      /// UpdateSV keeps at most one entry per PRN.
      /// </summary>
      public IAlmanacGPSSV FindGPSSV(PRN prn)
      {
         foreach (IAlmanacGPSSV sv in gps.SVs)
            if (sv.PRN == prn) return sv;
         return null;
      }

      public IAlmanacGlonassSV FindGloSV(Slot slot)
      {
         foreach (IAlmanacGlonassSV sv in glonass.SVs)
            if (sv.Slot == slot) return sv;
         return null;
      }

      /// <summary>
      /// Adds or replaces the entry of the satellite; false for an entry without a PRN.
      /// </summary>
      public bool UpdateSV(IAlmanacGPSSV sv)
      {
         // Entries with an invalid PRN are refused before the list or any listener is touched.
         if (sv == null || !sv.PRN.IsValid)
            return false;
         IList<IAlmanacGPSSV> list = gps.SVs;
         // Walks to the first position whose PRN is not less than the new one, which keeps the
         // list ascending. Example: with PRNs 3, 7 and 12, a new 7 replaces index 1, and a new 9
         // is inserted at index 2 before 12. The entry is stored by reference.
         int i = 0;
         while (i < list.Count && list[i].PRN < sv.PRN) i++;
         // An equal PRN at the stop position means an update, so the entry is replaced rather than
         // duplicated.
         if (i < list.Count && list[i].PRN == sv.PRN)
            list[i] = sv;
         else
            list.Insert(i, sv);
         OnChanged(new AlmanacElement(sv.PRN));
         return true;
      }

      public bool UpdateGlonassSV(IAlmanacGlonassSV sv)
      {
         if (sv == null || !sv.Slot.IsValid())
            return false;
         IList<IAlmanacGlonassSV> list = glonass.SVs;
         // Same sorted insert-or-replace as UpdateSV, ordered by the numeric Slot.Value. Changed
         // then reports only this slot.
         int i = 0;
         while (i < list.Count && list[i].Slot.Value < sv.Slot.Value) i++;
         if (i < list.Count && list[i].Slot == sv.Slot)
            list[i] = sv;
         else
            list.Insert(i, sv);
         OnChanged(new AlmanacElement(sv.Slot));
         return true;
      }

      public void UpdateIono(GPSIono _iono)
      {
         // A null argument is ignored and raises no Changed. Otherwise the instance replaces the
         // current one and Changed reports All.
         if (_iono == null) return;
         iono = _iono;
         OnChanged();
      }

      public void UpdateUTC(UTC _utc)
      {
         if (_utc == null) return;
         utc = _utc;
         OnChanged();
      }

      void OnChanged()
      {
         OnChanged(AlmanacElement.All);
      }

      void OnChanged(AlmanacElement element)
      {
         // The delegate is read once, so a handler that unsubscribes between the null check and
         // the call cannot cause a null invocation.
         EventHandler handler = Changed;
         if (handler != null)
            handler(this, new ValueArgs<AlmanacElement>(element));
      }

      internal static void WriteTime(BinaryWriter writer, GPSTime t)
      {
         // A null time is written as a default GPSTime, keeping the record length fixed so that
         // ReadTime stays aligned.
         GPSTime time = t ?? new GPSTime();
         writer.Write(time.Week);
         writer.Write(time.Seconds);
      }

      internal static GPSTime ReadTime(BinaryReader reader)
      {
         // The week is read as a separate statement before the seconds, matching the order
         // WriteTime uses.
         int week = reader.ReadInt32();
         return new GPSTime(week, reader.ReadDouble());
      }

      #region IFlattenable

      public int BytesRequired
      {
         // Measures the size by encoding the whole almanac, so each read costs a full
         // serialisation.
         get { return Encode().Length; }
      }

      public bool Decode(Bytes bytes) { return Flat.Decode(this, bytes); }
      public Bytes Encode() { return Flat.Encode(this); }

      /// <summary>
      /// False, with this almanac unchanged, when the data are not a whole almanac.
      /// </summary>
      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            // A different format version is refused before anything is read into the new sets.
            if (reader.ReadInt32() != FormatVersion)
               return false;
            AlmanacGPSSVSet newGPS = new AlmanacGPSSVSet();
            // The entry count comes from the stream. A count larger than the data available ends
            // in an end-of-stream exception, caught below.
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
               AlmanacGPSSV sv = new AlmanacGPSSV();
               if (!sv.ReadFrom(reader)) return false;
               newGPS.SVs.Add(sv);
            }
            AlmanacGlonassSVSet newGlo = new AlmanacGlonassSVSet();
            n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
               AlmanacGlonassSV sv = new AlmanacGlonassSV();
               if (!sv.ReadFrom(reader)) return false;
               newGlo.SVs.Add(sv);
            }
            GPSIono newIono = new GPSIono();
            newIono.ReadFrom(reader);
            UTC newUTC = new UTC();
            newUTC.ReadFrom(reader);

            // State is swapped only after every part has been read. Any earlier return or
            // exception leaves the previous almanac intact, although the reader's position has
            // still moved.
            gps = newGPS;
            glonass = newGlo;
            iono = newIono;
            utc = newUTC;
         }
         catch (Exception)
         {
            // Any read failure, such as a truncated stream, turns into false with no Changed
            // event.
            return false;
         }
         // Raised only after a complete, successful read, and it reports All.
         OnChanged();
         return true;
      }

      /// <summary>
      /// Entries of other implementations are written through AlmanacGPSSV/AlmanacGlonassSV
      /// copies.
      /// </summary>
      public void WriteTo(BinaryWriter writer)
      {
         writer.Write(FormatVersion);
         // Each list is preceded by its count, which ReadFrom uses to know how many entries
         // follow.
         writer.Write(gps.NmrSV);
         foreach (IAlmanacGPSSV sv in gps.SVs)
            ToGPS(sv).WriteTo(writer);
         writer.Write(glonass.NmrSV);
         foreach (IAlmanacGlonassSV sv in glonass.SVs)
            ToGlonass(sv).WriteTo(writer);
         iono.WriteTo(writer);
         utc.WriteTo(writer);
      }

      /// <summary>
      /// Reuses instances that are already AlmanacGPSSV. Any other implementation is copied field
      /// by field so it can use AlmanacGPSSV.WriteTo.
      /// </summary>
      static AlmanacGPSSV ToGPS(IAlmanacGPSSV sv)
      {
         AlmanacGPSSV a = sv as AlmanacGPSSV;
         if (a != null) return a;
         return new AlmanacGPSSV
         {
            PRN = sv.PRN, ToA = sv.ToA, ToI = sv.ToI, Health = sv.Health, Eccent = sv.Eccent, I0 = sv.I0,
            OmegaDot = sv.OmegaDot, RootA = sv.RootA, Omega0 = sv.Omega0, Omega = sv.Omega, M0 = sv.M0,
            Af0 = sv.Af0, Af1 = sv.Af1
         };
      }

      /// <summary>
      /// Same as ToGPS for GLONASS entries. The copy includes TauN and Channel so that no field is
      /// lost in the written record.
      /// </summary>
      static AlmanacGlonassSV ToGlonass(IAlmanacGlonassSV sv)
      {
         AlmanacGlonassSV a = sv as AlmanacGlonassSV;
         if (a != null) return a;
         return new AlmanacGlonassSV
         {
            Slot = sv.Slot, Channel = sv.Channel, ToI = sv.ToI, Health = sv.Health, DNA = sv.DNA,
            Lambda = sv.Lambda, TLambda = sv.TLambda, DeltaI = sv.DeltaI, DeltaDrac = sv.DeltaDrac,
            DeltaDracDot = sv.DeltaDracDot, Eccent = sv.Eccent, Perigee = sv.Perigee, TauN = sv.TauN
         };
      }

      #endregion
   }
}
