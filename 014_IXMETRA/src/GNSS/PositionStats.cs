/*
 * Holds three binary-serialisable records of a GNSS fix: an ECEF point, the differential
 * corrections it used, and UKOOA quality statistics. Each record writes its fields in a fixed
 * order in WriteTo and reads them back in the same order in ReadFrom. Encode and Decode go through
 * Flat, which wraps a byte buffer in a memory stream, so the stream form and the byte form share
 * one layout. ReadFrom turns any read exception into false, but fields read before the failure
 * keep their new values. Copy and Clone copy nested lists item by item, so a copy can be changed
 * without touching its source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// An ECEF position, metres.
   /// </summary>
   public class CartesianPosition : IRegularClass<CartesianPosition>, IFlattenable
   {
      public double X { get; set; }
      public double Y { get; set; }
      public double Z { get; set; }

      public CartesianPosition CreateDefault() { return new CartesianPosition(); }
      public void SetToDefault() { X = Y = Z = 0; }
      public void Copy(CartesianPosition t) { X = t.X; Y = t.Y; Z = t.Z; }
      public CartesianPosition Clone() { return new CartesianPosition { X = X, Y = Y, Z = Z }; }
      object ICloneable.Clone() { return Clone(); }

      /// <summary>
      /// Three 8-byte doubles, matching the three writes in WriteTo.
      /// </summary>
      public int BytesRequired { get { return 24; } }
      public bool Decode(Bytes bytes) { return Flat.Decode(this, bytes); }
      public Bytes Encode() { return Flat.Encode(this); }

      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            // The order X, Y, Z must match WriteTo; a stream that is too short throws, and the
            // catch turns that into false.
            X = reader.ReadDouble(); Y = reader.ReadDouble(); Z = reader.ReadDouble();
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }

      public void WriteTo(BinaryWriter writer)
      {
         writer.Write(X); writer.Write(Y); writer.Write(Z);
      }
   }

   /// <summary>
   /// The differential corrections a fix used: their mean age and the reference stations.
   /// </summary>
   public class DiffInfo : IRegularClass<DiffInfo>, IFlattenable
   {
      /// <summary>
      /// Every field is a value type, so the MemberwiseClone in Clone gives a copy that is
      /// independent of the original.
      /// </summary>
      public class Station
      {
         public int Ident { get; set; }
         public TimeSpan GpsLatency { get; set; }
         public double BaselineKM { get; set; }
         public int NmrSV { get; set; }
         public int RtcmID { get; set; }
         public bool IsValid { get; set; }

         public Station Clone() { return (Station)MemberwiseClone(); }
      }

      public DiffInfo()
      {
         Stations = new List<Station>();
      }

      public TimeSpan GPSLatency { get; set; }
      public int NmrUsed { get; set; }
      public List<Station> Stations { get; private set; }

      public DiffInfo CreateDefault() { return new DiffInfo(); }

      public void SetToDefault()
      {
         GPSLatency = TimeSpan.Zero;
         NmrUsed = 0;
         Stations.Clear();
      }

      public void Copy(DiffInfo t)
      {
         GPSLatency = t.GPSLatency;
         NmrUsed = t.NmrUsed;
         Stations.Clear();
         foreach (Station s in t.Stations)
            Stations.Add(s.Clone());
      }

      public DiffInfo Clone()
      {
         DiffInfo d = new DiffInfo();
         d.Copy(this);
         return d;
      }

      object ICloneable.Clone() { return Clone(); }

      /// <summary>
      /// The 16-byte header is 8 bytes of latency ticks, 4 for NmrUsed and 4 for the station count.
      /// Each station takes 29 bytes: 4 for the ident, 8 for the ticks, 8 for the baseline, 4 and 4
      /// for the two ints, and 1 for the bool. Two stations therefore give 16 + 58 = 74 bytes.
      /// </summary>
      public int BytesRequired { get { return 16 + Stations.Count * 29; } }
      public bool Decode(Bytes bytes) { return Flat.Decode(this, bytes); }
      public Bytes Encode() { return Flat.Encode(this); }

      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            // Latency is stored as a raw tick count, so it round-trips exactly.
            GPSLatency = TimeSpan.FromTicks(reader.ReadInt64());
            NmrUsed = reader.ReadInt32();
            // The stored count drives the loop; zero or a negative value yields an empty list.
            int n = reader.ReadInt32();
            // Existing stations are replaced, not appended to, but only once the header has been
            // read.
            Stations.Clear();
            for (int i = 0; i < n; i++)
            {
               Station s = new Station();
               s.Ident = reader.ReadInt32();
               s.GpsLatency = TimeSpan.FromTicks(reader.ReadInt64());
               s.BaselineKM = reader.ReadDouble();
               s.NmrSV = reader.ReadInt32();
               s.RtcmID = reader.ReadInt32();
               s.IsValid = reader.ReadBoolean();
               Stations.Add(s);
            }
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }

      public void WriteTo(BinaryWriter writer)
      {
         writer.Write(GPSLatency.Ticks);
         writer.Write(NmrUsed);
         // The count goes before the stations so that ReadFrom knows how many to read back.
         writer.Write(Stations.Count);
         foreach (Station s in Stations)
         {
            writer.Write(s.Ident);
            writer.Write(s.GpsLatency.Ticks);
            writer.Write(s.BaselineKM);
            writer.Write(s.NmrSV);
            writer.Write(s.RtcmID);
            writer.Write(s.IsValid);
         }
      }
   }

   public enum LLSqConfidence { Confidence95 }

   public enum LLSqPower { Power80 }

   /// <summary>
   /// Outcome of the overall model (F or RAIM) test of a least squares fix.
   /// </summary>
   public enum FTest { Unknown, Success, Failed, AcceptNull, RejectNull }

   /// <summary>
   /// External reliability: the largest undetected position and velocity errors, horizontal and
   /// vertical.
   /// </summary>
   public class ExtRel
   {
      /// <summary>
      /// All four values are set only here, so an instance never changes after construction.
      /// </summary>
      public ExtRel(double herlPos, double verlPos, double herlVel, double verlVel)
      {
         HERLPosition = herlPos;
         VERLPosition = verlPos;
         HERLVelocity = herlVel;
         VERLVelocity = verlVel;
      }

      public double HERLPosition { get; private set; }
      public double VERLPosition { get; private set; }
      public double HERLVelocity { get; private set; }
      public double VERLVelocity { get; private set; }
   }

   /// <summary>
   /// UKOOA quality measures of a least squares position: test outcome, precision (SD and error
   /// ellipse), reliability and the residuals of the observations.
   /// </summary>
   public class UKOOAStatistics : ICloneable, IFlattenable
   {
      /// <summary>
      /// What a residual belongs to: an observation number and the satellite.
      /// </summary>
      public class Desc
      {
         public Desc(int id, PRN prn)
         {
            Ident = id;
            PRN = prn;
            Slot = Slot.Null;
         }

         public Desc(int id, Slot slot)
         {
            Ident = id;
            PRN = PRN.Null;
            Slot = slot;
         }

         public int Ident { get; private set; }
         public PRN PRN { get; private set; }
         public Slot Slot { get; private set; }
         public bool IsGlonass { get { return !Slot.IsNull(); } }
      }

      public class Resid
      {
         public double wStat;
         public double mde;
         public double resid;
         public double residSD;
         public double sd;
         public Desc desc;

         public Resid Clone() { return (Resid)MemberwiseClone(); }
      }

      public UKOOAStatistics()
      {
         Resids = new List<Resid>();
         // Resids must exist before this call because SetToDefault clears the list.
         SetToDefault();
      }

      public LLSqConfidence Confidence { get; set; }
      public LLSqPower Power { get; set; }
      public int DegreesOfFreedom { get; set; }
      public double UnitVariance { get; set; }
      public FTest FTest { get; set; }
      public double RMS { get; set; }
      public Grid.SD SD { get; set; }
      public Ellipse ErrorEllipse { get; set; }
      public int NmrRefStation { get; set; }
      public List<Resid> Resids { get; private set; }
      public ExtRel ExtRel2D { get; set; }

      public void SetToDefault()
      {
         Confidence = LLSqConfidence.Confidence95;
         Power = LLSqPower.Power80;
         DegreesOfFreedom = 0;
         UnitVariance = 0;
         FTest = FTest.Unknown;
         RMS = 0;
         SD = new Grid.SD();
         ErrorEllipse = new Ellipse();
         NmrRefStation = 0;
         Resids.Clear();
         // A null value means there are no reliability figures; WriteTo then writes a false flag
         // and no values.
         ExtRel2D = null;
      }

      public UKOOAStatistics Clone()
      {
         // MemberwiseClone copies the value fields and shares ExtRel2D, whose setters are private.
         // SD, the ellipse and Resids are then replaced by copies so the two objects do not share
         // mutable state. Cloned residuals still share their Desc, which is read-only.
         UKOOAStatistics u = (UKOOAStatistics)MemberwiseClone();
         u.SD = SD.Clone();
         u.ErrorEllipse = new Ellipse();
         u.ErrorEllipse.Copy(ErrorEllipse);
         u.Resids = new List<Resid>();
         foreach (Resid r in Resids)
            u.Resids.Add(r.Clone());
         return u;
      }

      object ICloneable.Clone() { return Clone(); }

      /// <summary>
      /// The confidence level the ellipse is scaled to, found from how its axes change when it
      /// is brought to one SD.
      /// </summary>
      static Ellipse.Percent LevelOf(Ellipse e)
      {
         // A zero semi-major axis would make the ratio 0/0, so it is treated as one SD straight
         // away.
         if (e.SemiMajor == 0)
            return Ellipse.Percent.OneSD;
         Ellipse one = new Ellipse();
         one.Copy(e);
         one.SetPercent(Ellipse.Percent.OneSD);
         // The ratio of the stored axis to its one-SD form picks the level. A semi-major of 5
         // whose one-SD form is 2 gives k = 2.5, which is Percent95. A ratio of 1.18 gives
         // Percent50, and a ratio near 1 gives OneSD.
         double k = e.SemiMajor / one.SemiMajor;
         if (k > 2) return Ellipse.Percent.Percent95;
         if (k > 1.1) return Ellipse.Percent.Percent50;
         return Ellipse.Percent.OneSD;
      }

      /// <summary>
      /// The size depends on the residual count and the ExtRel2D flag, so the whole object is
      /// encoded just to measure it.
      /// </summary>
      public int BytesRequired { get { return Encode().Length; } }
      public bool Decode(Bytes bytes) { return Flat.Decode(this, bytes); }
      public Bytes Encode() { return Flat.Encode(this); }

      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            Confidence = (LLSqConfidence)reader.ReadInt32();
            Power = (LLSqPower)reader.ReadInt32();
            DegreesOfFreedom = reader.ReadInt32();
            UnitVariance = reader.ReadDouble();
            FTest = (FTest)reader.ReadInt32();
            RMS = reader.ReadDouble();
            // SD is read into a temporary, so a failed read leaves the current SD in place.
            Grid.SD sd = new Grid.SD();
            if (!sd.ReadFrom(reader))
               return false;
            SD = sd;
            double a = reader.ReadDouble(), b = reader.ReadDouble(), o = reader.ReadDouble();
            // The level read here was inferred by LevelOf when the record was written, not stored
            // from the ellipse directly.
            ErrorEllipse = new Ellipse(a, b, SAngle.FromRadians(o), (Ellipse.Percent)reader.ReadInt32());
            NmrRefStation = reader.ReadInt32();
            // This is cleared before the flag is read, so a record without reliability figures
            // does not keep the previous ones.
            ExtRel2D = null;
            if (reader.ReadBoolean())
            {
               double hp = reader.ReadDouble(), vp = reader.ReadDouble(), hv = reader.ReadDouble();
               ExtRel2D = new ExtRel(hp, vp, hv, reader.ReadDouble());
            }
            int n = reader.ReadInt32();
            Resids.Clear();
            for (int i = 0; i < n; i++)
            {
               Resid r = new Resid();
               r.wStat = reader.ReadDouble(); r.mde = reader.ReadDouble(); r.resid = reader.ReadDouble();
               r.residSD = reader.ReadDouble(); r.sd = reader.ReadDouble();
               // A false flag leaves desc null, matching the null check in WriteTo.
               if (reader.ReadBoolean())
               {
                  int id = reader.ReadInt32();
                  bool glonass = reader.ReadBoolean();
                  int sv = reader.ReadInt32();
                  // The GLONASS flag decides whether the single stored int becomes a Slot or a
                  // PRN.
                  r.desc = glonass ? new Desc(id, new Slot(sv)) : new Desc(id, new PRN(sv));
               }
               Resids.Add(r);
            }
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }

      public void WriteTo(BinaryWriter writer)
      {
         writer.Write((int)Confidence);
         writer.Write((int)Power);
         writer.Write(DegreesOfFreedom);
         writer.Write(UnitVariance);
         writer.Write((int)FTest);
         writer.Write(RMS);
         SD.WriteTo(writer);
         writer.Write(ErrorEllipse.SemiMajor);
         writer.Write(ErrorEllipse.SemiMinor);
         // Radians, to match SAngle.FromRadians in ReadFrom.
         writer.Write(ErrorEllipse.Orientation.AsRadian.Value);
         writer.Write((int)LevelOf(ErrorEllipse));
         writer.Write(NmrRefStation);
         writer.Write(ExtRel2D != null);
         if (ExtRel2D != null)
         {
            writer.Write(ExtRel2D.HERLPosition); writer.Write(ExtRel2D.VERLPosition);
            writer.Write(ExtRel2D.HERLVelocity); writer.Write(ExtRel2D.VERLVelocity);
         }
         writer.Write(Resids.Count);
         foreach (Resid r in Resids)
         {
            writer.Write(r.wStat); writer.Write(r.mde); writer.Write(r.resid); writer.Write(r.residSD); writer.Write(r.sd);
            writer.Write(r.desc != null);
            if (r.desc != null)
            {
               writer.Write(r.desc.Ident);
               writer.Write(r.desc.IsGlonass);
               // One int holds either the slot or the PRN; the flag written just before tells the
               // reader which one.
               writer.Write(r.desc.IsGlonass ? r.desc.Slot.Value : r.desc.PRN.Value);
            }
         }
      }
   }

   /// <summary>
   /// Encode/Decode through ReadFrom/WriteTo.
   /// </summary>
   static class Flat
   {
      /// <summary>
      /// Only the first bytes.Length bytes of the buffer are read, so a buffer longer than its used
      /// length is fine.
      /// </summary>
      public static bool Decode(IFlattenable item, Bytes bytes)
      {
         byte[] data = bytes.GetData() ?? new byte[0];
         return item.ReadFrom(new BinaryReader(new MemoryStream(data, 0, bytes.Length)));
      }

      public static Bytes Encode(IFlattenable item)
      {
         // The writer is flushed before ToArray so that any buffered bytes reach the stream.
         MemoryStream stream = new MemoryStream();
         BinaryWriter writer = new BinaryWriter(stream);
         item.WriteTo(writer);
         writer.Flush();
         return new Bytes(stream.ToArray());
      }
   }
}
