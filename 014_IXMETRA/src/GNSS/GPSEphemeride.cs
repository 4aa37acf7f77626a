using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// One broadcast ephemeris and clock set of a GPS satellite (IS-GPS-200 subframes 1 to 3).
   /// </summary>
   public interface IGPSEphemeride
   {
      PRN PRN { get; }
      GPSTime ToE { get; }
      GPSTime ToC { get; }
      int IODE { get; }
      int IODC { get; }
      double RootA { get; }
      double E { get; }
      SAngle I0 { get; }
      SAngle M0 { get; }
      SAngle Omega { get; }
      SAngle Omega0 { get; }
      SAngle OmegaDot { get; }
      SAngle IDot { get; }
      SAngle DeltaN { get; }
      SAngle Cuc { get; }
      SAngle Cus { get; }
      double Crc { get; }
      double Crs { get; }
      SAngle Cic { get; }
      SAngle Cis { get; }
      double Tgd { get; }
      double Af0 { get; }
      double Af1 { get; }
      double Af2 { get; }
      int Health { get; }
      bool IsHealthy { get; }
      string AccuracyDesc { get; }
      string CurveFitDesc { get; }
      string HealthDesc { get; }
      bool CalculatePosn(GPSTime t, GPSEphemeride.Result result);
   }

   /// <summary>
   /// The ephemerides held for one satellite, newest first.
   /// </summary>
   public interface IGPSEphemerisSV : IEnumerable<IGPSEphemeride>
   {
      PRN PRN { get; }
      bool IsHealthy { get; }
      int NmrEphem { get; }
      IGPSEphemeride GetEphem(int index);
      bool HasEphemeris { get; }
      /// <summary>
      /// The newest ephemeris, or null.
      /// </summary>
      IGPSEphemeride Current { get; }
   }

   public interface IGPSEphemeris : IFlattenable
   {
      int NmrSV { get; }
      bool Contains(PRN prn);
      IGPSEphemerisSV Find(PRN prn);
   }

   public class GPSEphemeride : IGPSEphemeride
   {
      /// <summary>
      /// WGS 84 earth's gravitational constant (with atmosphere), m³/s²; the reference values of
      /// Ephemeris_ut are computed with it.
      /// </summary>
      public const double Mu = 3.986004418e14;
      /// <summary>
      /// WGS 84 earth rotation rate, rad/s.
      /// </summary>
      public const double OmegaDotEarth = 7.2921151467e-5;
      /// <summary>
      /// Relativistic clock constant F = -2√µ/c², s/√m.
      /// </summary>
      public const double F = -4.442807633e-10;

      /// <summary>
      /// Position (ECEF, metres) and clock offset (seconds) of the satellite at a time.
      /// </summary>
      public class Result
      {
         public int IODE;
         public ECEF Posn = new ECEF();
         public double Clock;
      }

      public GPSEphemeride()
      {
         PRN = PRN.Null;
         ToA = new GPSTime();
         ToE = new GPSTime();
         ToC = new GPSTime();
         M0 = Omega0 = I0 = Omega = DeltaN = OmegaDot = IDot = Cuc = Cus = Cic = Cis = SAngle.Zero;
      }

      public PRN PRN { get; set; }
      /// <summary>
      /// When the ephemeris was received.
      /// </summary>
      public GPSTime ToA { get; set; }
      public GPSTime ToE { get; set; }
      public GPSTime ToC { get; set; }
      public int IODE { get; set; }
      public int IODC { get; set; }
      public double RootA { get; set; }
      public double E { get; set; }
      public SAngle I0 { get; set; }
      public SAngle M0 { get; set; }
      public SAngle Omega { get; set; }
      public SAngle Omega0 { get; set; }
      /// <summary>
      /// Rate of right ascension, per second.
      /// </summary>
      public SAngle OmegaDot { get; set; }
      /// <summary>
      /// Rate of inclination, per second.
      /// </summary>
      public SAngle IDot { get; set; }
      /// <summary>
      /// Mean motion difference, per second.
      /// </summary>
      public SAngle DeltaN { get; set; }
      public SAngle Cuc { get; set; }
      public SAngle Cus { get; set; }
      public double Crc { get; set; }
      public double Crs { get; set; }
      public SAngle Cic { get; set; }
      public SAngle Cis { get; set; }
      public double Tgd { get; set; }
      public double Af0 { get; set; }
      public double Af1 { get; set; }
      public double Af2 { get; set; }
      /// <summary>
      /// User range accuracy index (0 to 15).
      /// </summary>
      public int URA { get; set; }
      /// <summary>
      /// The six-bit SV health of subframe 1.
      /// </summary>
      public int Health { get; set; }
      /// <summary>
      /// Curve fit interval flag: 0 four hours, 1 more than four hours.
      /// </summary>
      public int FitInterval { get; set; }
      /// <summary>
      /// Codes on L2: 1 P code, 2 C/A code.
      /// </summary>
      public int L2Codes { get; set; }
      public bool HasL2PData { get; set; }

      public bool IsHealthy { get { return Health == 0; } }

      public string HealthDesc { get { return HealthToDesc(Health); } }

      public string CurveFitDesc { get { return FitInterval == 0 ? "4 hours" : "> 4 hours"; } }

      static readonly string[] uraMetres =
      {
         "2.4 m", "3.4 m", "4.85 m", "6.85 m", "9.65 m", "13.65 m", "24 m", "48 m",
         "96 m", "192 m", "384 m", "768 m", "1536 m", "3072 m", "6144 m", "> 6144 m"
      };

      public string AccuracyDesc
      {
         get { return (URA >= 0 && URA < uraMetres.Length) ? uraMetres[URA] : "unknown"; }
      }

      /// <summary>
      /// Text for a health value: "OK" for 0, else the value in hex.
      /// </summary>
      public static string HealthToDesc(int health)
      {
         if (health == 0)
            return "OK";
         return string.Format("Unhealthy (0x{0:X2})", health);
      }

      /// <summary>
      /// Seconds from 'from' to t, both taken as times of week, corrected for the week crossover
      /// (IS-GPS-200 20.3.3.4.3).
      /// </summary>
      static double WeekDiff(GPSTime t, GPSTime from)
      {
         double dt = t.Seconds - from.Seconds;
         if (dt > 302400) dt -= GPSTime.SecondsPerWeek;
         else if (dt < -302400) dt += GPSTime.SecondsPerWeek;
         return dt;
      }

      /// <summary>
      /// Satellite position (ECEF at time t) and clock offset by the user algorithm of
      /// IS-GPS-200 table 20-IV; the clock includes the relativistic term, not Tgd.
      /// </summary>
      public bool CalculatePosn(GPSTime t, Result result)
      {
         double a = RootA * RootA;
         if (a <= 0)
            return false;
         double n0 = Math.Sqrt(Mu / (a * a * a));
         double tk = WeekDiff(t, ToE);
         double n = n0 + DeltaN.AsRadian.Value;
         double mk = M0.AsRadian.Value + n * tk;

         double ek = mk;
         for (int i = 0; i < 30; i++)
         {
            double next = mk + E * Math.Sin(ek);
            if (Math.Abs(next - ek) < 1e-14)
            {
               ek = next;
               break;
            }
            ek = next;
         }

         double sinE = Math.Sin(ek);
         double cosE = Math.Cos(ek);
         double vk = Math.Atan2(Math.Sqrt(1 - E * E) * sinE, cosE - E);
         double phik = vk + Omega.AsRadian.Value;
         double sin2p = Math.Sin(2 * phik);
         double cos2p = Math.Cos(2 * phik);

         double uk = phik + Cus.AsRadian.Value * sin2p + Cuc.AsRadian.Value * cos2p;
         double rk = a * (1 - E * cosE) + Crs * sin2p + Crc * cos2p;
         double ik = I0.AsRadian.Value + IDot.AsRadian.Value * tk + Cis.AsRadian.Value * sin2p + Cic.AsRadian.Value * cos2p;

         double xp = rk * Math.Cos(uk);
         double yp = rk * Math.Sin(uk);
         double omegak = Omega0.AsRadian.Value + (OmegaDot.AsRadian.Value - OmegaDotEarth) * tk - OmegaDotEarth * ToE.Seconds;

         double cosO = Math.Cos(omegak);
         double sinO = Math.Sin(omegak);
         double cosI = Math.Cos(ik);

         result.IODE = IODE;
         result.Posn.X = xp * cosO - yp * cosI * sinO;
         result.Posn.Y = xp * sinO + yp * cosI * cosO;
         result.Posn.Z = yp * Math.Sin(ik);

         double dtc = WeekDiff(t, ToC);
         result.Clock = Af0 + Af1 * dtc + Af2 * dtc * dtc + F * E * RootA * sinE;
         return true;
      }
      internal static void WriteTo(BinaryWriter writer, IGPSEphemeride e)
      {
         GPSEphemeride g = e as GPSEphemeride ?? new GPSEphemeride();
         e.PRN.WriteTo(writer);
         Almanac.WriteTime(writer, g.ToA);
         Almanac.WriteTime(writer, e.ToE);
         Almanac.WriteTime(writer, e.ToC);
         writer.Write(e.IODE); writer.Write(e.IODC); writer.Write(e.Health);
         writer.Write(g.URA); writer.Write(g.FitInterval); writer.Write(g.L2Codes); writer.Write(g.HasL2PData);
         foreach (double v in new[] { e.RootA, e.E, e.Crc, e.Crs, e.Tgd, e.Af0, e.Af1, e.Af2 })
            writer.Write(v);
         foreach (SAngle a in new[] { e.I0, e.M0, e.Omega, e.Omega0, e.OmegaDot, e.IDot, e.DeltaN, e.Cuc, e.Cus, e.Cic, e.Cis })
            writer.Write(a.AsRadian.Value);
      }

      internal static GPSEphemeride ReadFrom(BinaryReader reader)
      {
         GPSEphemeride e = new GPSEphemeride();
         PRN prn = new PRN();
         if (!prn.ReadFrom(reader))
            return null;
         e.PRN = prn;
         e.ToA = Almanac.ReadTime(reader);
         e.ToE = Almanac.ReadTime(reader);
         e.ToC = Almanac.ReadTime(reader);
         e.IODE = reader.ReadInt32(); e.IODC = reader.ReadInt32(); e.Health = reader.ReadInt32();
         e.URA = reader.ReadInt32(); e.FitInterval = reader.ReadInt32(); e.L2Codes = reader.ReadInt32(); e.HasL2PData = reader.ReadBoolean();
         e.RootA = reader.ReadDouble(); e.E = reader.ReadDouble(); e.Crc = reader.ReadDouble(); e.Crs = reader.ReadDouble();
         e.Tgd = reader.ReadDouble(); e.Af0 = reader.ReadDouble(); e.Af1 = reader.ReadDouble(); e.Af2 = reader.ReadDouble();
         e.I0 = SAngle.FromRadians(reader.ReadDouble()); e.M0 = SAngle.FromRadians(reader.ReadDouble());
         e.Omega = SAngle.FromRadians(reader.ReadDouble()); e.Omega0 = SAngle.FromRadians(reader.ReadDouble());
         e.OmegaDot = SAngle.FromRadians(reader.ReadDouble()); e.IDot = SAngle.FromRadians(reader.ReadDouble());
         e.DeltaN = SAngle.FromRadians(reader.ReadDouble()); e.Cuc = SAngle.FromRadians(reader.ReadDouble());
         e.Cus = SAngle.FromRadians(reader.ReadDouble()); e.Cic = SAngle.FromRadians(reader.ReadDouble());
         e.Cis = SAngle.FromRadians(reader.ReadDouble());
         return e;
      }
   }

   /// <summary>
   /// The ephemerides of one GPS satellite, newest first; one per IODE.
   /// </summary>
   public class GPSEphemerisSV : IGPSEphemerisSV
   {
      PRN prn;
      List<IGPSEphemeride> ephems;

      public GPSEphemerisSV(PRN _prn)
      {
         prn = _prn;
         ephems = new List<IGPSEphemeride>();
      }

      public PRN PRN { get { return prn; } }
      public int NmrEphem { get { return ephems.Count; } }
      public IGPSEphemeride GetEphem(int index) { return ephems[index]; }
      public bool HasEphemeris { get { return ephems.Count > 0; } }
      public IGPSEphemeride Current { get { return ephems.Count > 0 ? ephems[0] : null; } }

      /// <summary>
      /// Healthy when the newest ephemeris says so.
      /// </summary>
      public bool IsHealthy { get { return ephems.Count > 0 && ephems[0].IsHealthy; } }

      /// <summary>
      /// Puts the ephemeris first, replacing one with the same IODE; at most max are kept.
      /// </summary>
      public void Add(IGPSEphemeride ephem, int max)
      {
         ephems.RemoveAll(e => e.IODE == ephem.IODE);
         ephems.Insert(0, ephem);
         while (ephems.Count > max)
            ephems.RemoveAt(ephems.Count - 1);
      }

      public IEnumerator<IGPSEphemeride> GetEnumerator() { return ephems.GetEnumerator(); }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
   }

   /// <summary>
   /// The GPS ephemerides of all satellites, keyed by PRN.
   /// </summary>
   public class GPSEphemeris : IGPSEphemeris
   {
      public int MaxPerSV = 3;

      SortedDictionary<int, GPSEphemerisSV> svs = new SortedDictionary<int, GPSEphemerisSV>();

      public event EventHandler Changed;

      public int NmrSV { get { return svs.Count; } }

      public bool Contains(PRN prn) { return svs.ContainsKey(prn.Value); }

      public IGPSEphemerisSV Find(PRN prn)
      {
         GPSEphemerisSV sv;
         return svs.TryGetValue(prn.Value, out sv) ? sv : null;
      }

      public void Update(IGPSEphemeride ephem)
      {
         GPSEphemerisSV sv;
         if (!svs.TryGetValue(ephem.PRN.Value, out sv))
         {
            sv = new GPSEphemerisSV(ephem.PRN);
            svs.Add(ephem.PRN.Value, sv);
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

      #region IFlattenable

      public int BytesRequired { get { return Encode().Length; } }

      public bool Decode(Bytes bytes) { return Flat.Decode(this, bytes); }
      public Bytes Encode() { return Flat.Encode(this); }

      /// <summary>
      /// Every ephemeris of every satellite, oldest first so that reading them back keeps the
      /// order. False, with this set unchanged, on data that are not a whole set.
      /// </summary>
      public bool ReadFrom(BinaryReader reader)
      {
         var read = new SortedDictionary<int, GPSEphemerisSV>();
         try
         {
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
               GPSEphemeride e = GPSEphemeride.ReadFrom(reader);
               if (e == null)
                  return false;
               GPSEphemerisSV sv;
               if (!read.TryGetValue(e.PRN.Value, out sv))
                  read.Add(e.PRN.Value, sv = new GPSEphemerisSV(e.PRN));
               sv.Add(e, MaxPerSV);
            }
         }
         catch (Exception)
         {
            return false;
         }
         svs = read;
         return true;
      }

      public void WriteTo(BinaryWriter writer)
      {
         var all = new List<IGPSEphemeride>();
         foreach (GPSEphemerisSV sv in svs.Values)
            for (int i = sv.NmrEphem - 1; i >= 0; i--)
               all.Add(sv.GetEphem(i));
         writer.Write(all.Count);
         foreach (IGPSEphemeride e in all)
            GPSEphemeride.WriteTo(writer, e);
      }

      #endregion
   }
}
