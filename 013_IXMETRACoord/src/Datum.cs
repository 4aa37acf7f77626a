/*
 * Names a datum by a string and a Spheroid, treats two datums as equal when both match, and
 * defines an abstract Transform that moves positions from one datum to another. Subclasses of
 * Transform supply only the ECEF step; ForwardGeog and ReverseGeog wrap it by converting
 * geographic coordinates to ECEF on one datum's spheroid and back on the other's. A few datums are
 * kept in static fields.
 */
namespace IXMETRA.Coord
{
//*******************************
//           Datum
//*******************************
public class Datum
{
   // Instance
   public string Name;
   public Spheroid Spheroid;

   // Constructor
   public Datum()
   {
      // The name stays null here; equality and hashing both accept a null name.
      Spheroid = Coord.Spheroid.International1924;
   }

   public Datum(string _name, Spheroid _spheroid)
   {
      Name = _name;
      Spheroid = _spheroid;
   }

   // Comparison
   public static bool operator == (Datum datum1, Datum datum2)
   {
      // Two nulls or the same instance are equal and exactly one null is unequal, so IsTheSameAs
      // never receives a null argument.
      if (object.ReferenceEquals(datum1, datum2))
         return true;

      if (object.ReferenceEquals(datum1, null) || object.ReferenceEquals(datum2, null))
         return false;

      return (datum1.IsTheSameAs(datum2));
   }

   public static bool operator != (Datum datum1, Datum datum2)
   {
      return !(datum1 == datum2);
   }

   public override bool Equals(object obj)
   {
      if (object.ReferenceEquals(obj, this))
      {
         return true;
      }

      Datum other = obj as Datum;

      if (object.ReferenceEquals(null, other))
      {
         return false;
      }

      if (string.Compare(other.Name, Name) != 0)
      {
         return false;
      }

      if (!other.Spheroid.Equals(Spheroid))
      {
         return false;
      }

      return true;
   }

   public override int GetHashCode()
   {
      // A null name contributes 0, in line with Equals, where string.Compare treats two null names
      // as equal.
      return (Name == null ? 0 : Name.GetHashCode()) ^ Spheroid.GetHashCode();
   }

   public bool IsTheSameAs(Datum datum)
   {
      if (Name != datum.Name)
         return false;

      if (Spheroid != datum.Spheroid)
         return false;

      return true;
   }

   public abstract class Transform
   {
      public Datum FromDatum;
      public Datum ToDatum;

      public abstract Transform Clone();

      public Transform()
      {
      }

      public Transform(Datum _from, Datum _to)
      {
         FromDatum = _from;
         ToDatum = _to;
      }

      public abstract bool ForwardECEF(ECEF from, ECEF to);

      public virtual bool ForwardGeog(Geog from, Geog to)
      {
         if (!IsValid)
            return false;

         // The from position becomes ECEF on the source spheroid, ForwardECEF moves it, and the
         // target spheroid writes the result into to; to is left untouched when IsValid is false
         // or ForwardECEF fails.
         ECEF fecef = new ECEF();
         ECEF tecef = new ECEF();

         FromSpheroid.GeogToECEF(from, fecef);

         if (!ForwardECEF(fecef, tecef))
            return false;

         ToSpheroid.ECEFToGeog(tecef, to);

         return true;
      }

      public abstract bool ReverseECEF(ECEF to, ECEF from);

      public virtual bool ReverseGeog(Geog to, Geog from)
      {
         if (!IsValid)
            return false;

         // Mirror of ForwardGeog: the target spheroid converts in, ReverseECEF maps back, and the
         // source spheroid writes into from.
         ECEF tecef = new ECEF();
         ECEF fecef = new ECEF();

         ToSpheroid.GeogToECEF(to, tecef);

         if (!ReverseECEF(tecef, fecef))
            return false;

         FromSpheroid.ECEFToGeog(fecef, from);

         return true;
      }

      public bool IsValid
      {
         get {return (FromDatum != null && ToDatum != null);}
      }

      public Spheroid FromSpheroid
      {
         // Read through the datum on every call, so a later change to its Spheroid affects the
         // next conversion; a null FromDatum would throw here, which IsValid checks for before the
         // Geog methods use it.
         get {return FromDatum.Spheroid;}
      }

      public Spheroid ToSpheroid
      {
         get {return ToDatum.Spheroid;}
      }
   }

   public static Datum WGS84 = new Datum("WGS84", Spheroid.WGS84);
   public static Datum OSGB36 = new Datum("OSGB36", Spheroid.Airy1830);
   public static Datum ED50 = new Datum("ED50", Spheroid.International1924);
}
}
