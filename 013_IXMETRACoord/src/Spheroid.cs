using System;
using System.Linq;
using IXMETRA.Coord;
using IXMETRA.IO;


namespace IXMETRA.Coord
{
    /// <summary>
    /// Represents an ellipsoidal spheroid. Must be set with a major axis and one other defining term. 
    /// </summary>
    public class Spheroid
    {
        #region members - data

        /// <summary>
        /// The readonly name of the spheroid can be got from the Name property
        /// </summary>
        private string name;

        /// <summary>
        /// The Term that was used to defined the spheroid (other than Semi-Major): access wrt DefinedBy 
        /// </summary>
        private Term definedBy;

        /// <summary>
        /// The readonly semi-major axis of the spheroid, available from the SemiMajor property
        /// </summary>
        private double a;

        /// <summary>
        /// The readonly semi-minor axis of the spheroid, available from the SemiMinor property
        /// </summary>
        private double b;

        /// <summary>
        /// The readonly flattening - available from the Flattening property
        /// </summary>
        private double f;

        /// <summary>
        /// The readonly inverse flattening - available from the InvFlattening property
        /// </summary>
        private double fInverse;

        /// <summary>
        /// The readonly eccentricity - available from the Eccentricity property
        /// </summary>
        private double e;

        /// <summary>
        /// The readonly eccentricity squared - available from the EccentricitySquared property
        /// </summary>
        private double eSquared;

        /// <summary>
        /// Is true for the spheroids defined here as defaults
        /// </summary>
        private bool readOnly;

        #endregion

        //////

        /// <summary>
        /// Has defaults to satisfy flattenable.
        /// Sets the WGS 84 axes, defined by semi-minor, not read-only.
        /// </summary>
        public Spheroid()
        {
            // Uses WGS84 axes with an empty name, so it never equals Spheroid.WGS84, whose name
            // differs.
            Set(6378137.0, 6356752.3142, Term.SemiMinor, string.Empty);
            readOnly = false;
        }

        /// <param name="_a">semi-major axis</param>
        /// <param name="value">value of the term selected by _definedBy</param>
        /// <param name="_definedBy">the term that value gives</param>
        /// <param name="_name">the name of the spheroid</param>
        /// <param name="_readOnly">whether the spheroid is read-only</param>
        public Spheroid(double _a, double value, Term _definedBy, string _name, bool _readOnly)
        {
            Set(_a, value, _definedBy, _name);
            readOnly = _readOnly;
        }

        /// <summary>
        /// Constructs a spheroid given its semi-major and semi-minor axes in some unit, and the
        /// conversion from that unit to metres.
        /// </summary>
        /// <param name="_a">semi-major axis</param>
        /// <param name="_b">semi-minor axis</param>
        /// <param name="unitToMetre">conversion factor from the axes' unit to metres</param>
        /// <param name="_name">the name of the spheroid</param>
        /// <param name="_readOnly">whether the spheroid is read-only</param>
        public Spheroid(double _a, double _b, double unitToMetre, string _name, bool _readOnly)
        {
            // Both axes are converted to metres before the derived terms are computed. Clarke 1858
            // uses this with axes in feet.
            Set(_a * unitToMetre, _b * unitToMetre, Term.SemiMinor, _name);
            readOnly = _readOnly;
        }

        /// <summary>
        /// Copy constructor - makes a physically independent copy
        /// </summary>
        /// <param name="spheroid">Spheroid to copy from</param>
        public Spheroid(Spheroid spheroid)
        {
            Copy(spheroid);
        }

        /// <summary>
        /// Returns a copy of this Spheroid. Makes a physically copy
        /// </summary>
        /// <returns>the copy</returns>
        public Spheroid Clone() { return new Spheroid(this); }


        #region fundamentals

        /// <summary>
        /// Comparitors compare all defining data exactly, including the name and the defining term.
        /// The readOnly member is not compared.
        /// </summary>
        /// <param name="sph1">one spheroid to compare</param>
        /// <param name="sph2">other spheroid to compare</param>
        /// <returns>true if they are identical</returns>
        public static bool operator ==(Spheroid sph1, Spheroid sph2)
        {
            // Two nulls compare equal, and a left null against a non-null right compares unequal.
            if (object.ReferenceEquals(sph1, null)) return object.ReferenceEquals(sph2, null);
            return sph1.IsTheSameAs(sph2);
        }
        public static bool operator !=(Spheroid sph1, Spheroid sph2) { return !(sph1 == sph2); }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null) || obj.GetType() != typeof(Spheroid)) // exact match only
            {
                return false;
            }
            Spheroid sph = obj as Spheroid;
            return IsTheSameAs(sph);
        }

        public override int GetHashCode()
        {
            // Truncating to int makes f and e contribute 0 for any real spheroid, so the hash
            // depends only on a and b.
            return (int) a ^ (int)b ^ (int)f ^ (int)e;
        }

        /// <summary>
        /// Performs an exact comparison between spheroids. The member readOnly is not compared.
        /// restriction: will never say two identical spheroids are the same if they were defined in different ways (i.e. flattening and not semi-minor)
        /// </summary>
        /// <param name="spheroid"></param>
        /// <returns>true if the spheroids are the same</returns>
        public bool IsTheSameAs(Spheroid spheroid)
        {
            if (object.ReferenceEquals(spheroid, null)) return false;
            if (name != spheroid.name) return false;
            if (definedBy != spheroid.definedBy) return false;
            if (a != spheroid.a) return false;
            if (b != spheroid.b)return false;
            if (f != spheroid.f) return false;
            if (fInverse != spheroid.fInverse) return false;
            if (e != spheroid.e) return false;
            if (eSquared != spheroid.eSquared) return false;
            return true;
        }

        #endregion

        /// <summary>
        /// Sets this Spheroid to the given values
        /// </summary>
        /// <param name="_a">semi-major axis</param>
        /// <param name="value">value of term selected by definedBy</param>
        /// <param name="_definedBy">Specifies what the term was set by</param>
        /// <param name="_name">the name of the datum</param>
        public void Set(double _a, double value, Term _definedBy, string _name)
        {
            // The semi-major axis is always a, so it cannot also serve as the second defining
            // term. Any other Term value outside the switch leaves the old derived terms in place.
            if (_definedBy == Term.SemiMajor) throw new System.ArgumentException("Can't define a spheroid with the Semi-Major", "_definedBy");

            a = _a;
            name = _name;
            definedBy = _definedBy;

            switch (definedBy)
            {
                case Term.SemiMinor: CalcUsingSemiMinor(value); break;
                case Term.Flattening: CalcUsingFlattening(value); break;
                // An inverse flattening of zero gives an infinite flattening.
                case Term.InvFlattening: CalcUsingFlattening(1 / value); break;
                case Term.Eccentricity: CalcUsingEccentricity(value); break;
                // The eccentricity-squared definition is stored as its root, so e·e may differ
                // from the input in the last bits.
                case Term.EccentricitySquared: CalcUsingEccentricity(Number.Root(value)); break;
            }
        }

        /// <summary>
        /// Makes a physical copy of the spheroid
        /// </summary>
        /// <param name="spheroid">Spheroid to copy from</param>
        public void Copy(Spheroid spheroid)
        {
            name = spheroid.name;
            definedBy = spheroid.definedBy;
            a = spheroid.a;
            b = spheroid.b;
            f = spheroid.f;
            fInverse = spheroid.fInverse;
            e = spheroid.e;
            eSquared = spheroid.eSquared;
            readOnly = spheroid.readOnly;
        }


        /// <summary>
        /// Returns the readonly data get the name
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// Returns the readonly data get the term selected by the last Set(..)
        /// </summary>
        public Term DefinedBy { get { return definedBy; } }

        /// <summary>
        /// Whether this spheroid is one of the read-only defaults
        /// </summary>
        public bool ReadOnly { get { return readOnly; } }

        /// <summary>
        /// Returns the readonly semi-major axis
        /// </summary>
        public double SemiMajor { get { return a; } }

        /// <summary>
        /// Returns the readonly semi-minor axis
        /// </summary>
        public double SemiMinor { get { return b; } }

        /// <summary>
        /// Returns the readonly flattening
        /// </summary>
        public double Flattening { get { return f; } }

        /// <summary>
        /// Returns the readonly inverse flattening
        /// </summary>
        public double InvFlattening { get { return fInverse; } }

        /// <summary>
        /// Returns the readonly eccentricity (NOT squared!)
        /// </summary>
        public double Eccentricity { get { return e; } }

        /// <summary>
        /// Returns the readonly eccentricity Squared
        /// </summary>
        public double EccentricitySquared { get { return eSquared; } }

        /// <summary>
        /// Returns the readonly value
        /// </summary>
        public double DefiningValue { get { return GetTerm(definedBy); } }

        public double this[Term term] { get { return GetTerm(term); } }

        /// <summary>
        /// Returns the value of the spheroid term as selected by the Term.
        /// </summary>
        /// <param name="term"></param>
        /// <returns></returns>
        public double GetTerm(Term term)
        {
            Term t = term;
            switch (t)
            {
                case Term.Flattening: return f; 
                case Term.InvFlattening: return fInverse; 
                case Term.Eccentricity: return e; 
                case Term.EccentricitySquared: return eSquared; 
                case Term.SemiMajor: return a;
                // SemiMinor and any unlisted Term both fall through to b.
                default: return b; 
            }
        }

        /// <summary>
        /// Calculates and returns the radius of curvature in the prime vertical at latitude phi
        /// </summary>
        /// <param name="phi"></param>
        /// <returns>the radius of curvature in the prime vertical at latitude phi</returns>
        public double CalcN(Latitude phi)
        {
            double sinPhi = phi.Sin;
            double sinPhiSquared = sinPhi * sinPhi;
            double n = GetN(sinPhiSquared);
            return n;	// the radius of curvature in the prime vertical at latitude phi (N)
        }

        /// <summary>
        /// Calculates nu^2 at a specified latitude
        /// </summary>
        /// <param name="phi">Geographical latitude</param>
        /// <returns>The calculated value of nu^2</returns>
        public double CalcNu2(Latitude phi)
        {
            double cosPhi = phi.Cos;
            double cosPhiSquared = cosPhi * cosPhi;
            double aSquared = a * a;
            double bSquared = b * b;
            // This is the second eccentricity times cos²phi, which is zero at the poles.
            double nu2 = ((aSquared - bSquared) * cosPhiSquared) / bSquared;
            return nu2;
        }

        /// <summary>
        /// This is the mean of a and b only. For WGS84 it is about 6367444.66 m.
        /// </summary>
        public double Radius { get { return 0.5 * (a + b); } }

        /// <summary>
        /// This is Bowring's single-step closed form with no iteration. On the polar axis p is
        /// zero, so theta and phi come out as ±90° while height divides by cos phi, which is about
        /// 0.
        /// </summary>
        public void ECEFToGeog(ECEF ecef, Geog geog)
        {
            double x = ecef.X;
            double y = ecef.Y;
            double z = ecef.Z;

            double p = Number.Root(x * x + y * y);
            // Using a and b here is what makes theta the parametric latitude. Swapping them makes
            // the result worse.
            Angle theta = Angle.ArcTan((z * a) / (p * b));

            double sinTheta = theta.Sin;
            double cosTheta = theta.Cos;

            double bSquared = b * b;

            double aSquared = a * a;
            double epsilonPrimeSquared = (aSquared - bSquared) / bSquared;

            double numPhi = z + epsilonPrimeSquared * b * sinTheta * sinTheta * sinTheta;
            double denPhi = p - this.eSquared * a * cosTheta * cosTheta * cosTheta;

            Angle phi = Angle.ArcTan(numPhi / denPhi);

            double sinPhi = phi.Sin;
            double sinPhiSquared = sinPhi * sinPhi;

            double nu = GetN(sinPhiSquared);

            // The two-argument arctangent puts lambda in the correct quadrant. At x = y = 0 the
            // longitude is whatever ArcTan(0, 0) returns.
            Angle lambda = Angle.ArcTan(y, x);
            double height = (p / phi.Cos) - nu;

            geog.Phi = phi;
            geog.Lambda = lambda;
            geog.Height = height;
        }

        public void GeogToECEF(Geog geog, ECEF ecef)
        {
            Angle phi = geog.Phi;
            Angle lambda = geog.Lambda;

            double height = geog.Height;

            double sinPhi = phi.Sin;
            double cosPhi = phi.Cos;

            double cosLambda = lambda.Cos;
            double sinLambda = lambda.Sin;

            double sinPhiSquared = sinPhi * sinPhi;
            double n = GetN(sinPhiSquared);

            double nPlusH = n + geog.Height;
            double xDeg = nPlusH * cosPhi * cosLambda;
            double yDeg = nPlusH * cosPhi * sinLambda;
            // z uses N(1 − e²) rather than N, so points at the poles land at b + h.
            double zDeg = (n * (1.0 - this.eSquared) + geog.Height) * sinPhi;

            ecef.Set(xDeg, yDeg, zDeg);
        }

        /// <summary>
        /// Calculates all 6 terms from the given SemiMinor and semi-major
        /// </summary>
        /// <param name="_b">semi-minor axis length</param>
        private void CalcUsingSemiMinor(double _b)
        {
            b = _b;
            // For WGS84 this gives f ≈ 0.0033528107 and 1/f ≈ 298.257. A sphere with a = b gives f
            // = 0 and an infinite inverse flattening.
            f = (a - b) / a;
            fInverse = 1.0 / f;
            eSquared = 2.0 * f - f * f;
            e = Number.Root(eSquared);
        }

        /// <summary>
        /// Calculates all 6 terms from the given Flattening and semi-major
        /// </summary>
        /// <param name="_f">flattening</param>
        private void CalcUsingFlattening(double _f)
        {
            f = _f;
            fInverse = 1.0 / f;
            b = a - f * a;
            eSquared = 2.0 * f - f * f;
            e = Number.Root(eSquared);
        }

        /// <summary>
        /// Calculates all 6 terms from the given Eccentricity
        /// </summary>
        /// <param name="_e">Eccentricity (NOT SQUARED!)</param>
        private void CalcUsingEccentricity(double _e)
        {
            e = _e;
            eSquared = e * e;
            // This comes from b = a·√(1 − e²), and f = 1 − b/a.
            f = 1.0 - Number.Root(1.0 - eSquared);
            fInverse = 1.0 / f;
            b = a - f * a;
        }

        private double GetN(double sinPhiSquared)
        {
            // eqn 13
            return a / Number.Root(1 - eSquared * sinPhiSquared);
        }

        /// <summary>
        /// These shared instances are flagged read-only, but Set and Copy do not check the flag, so
        /// the flag alone does not protect them.
        /// </summary>
        public static Spheroid WGS84		= new Spheroid(6378137.0,	6356752.3142,	Term.SemiMinor,			"WGS 84",						true);
        public static Spheroid Bessel		= new Spheroid(6377397.155,	299.1528128,	Term.InvFlattening,	    "Bessel",						true);
        public static Spheroid Airy1830	    = new Spheroid(6377563.396,	6356256.910,	Term.SemiMinor,			"Airy 1830",					true);
        public static Spheroid Airy1830Mod	= new Spheroid(6377340.189,	6356034.447,	Term.SemiMinor,			"Airy 1830 (mod)",				true);
        public static Spheroid International1924 = new Spheroid(6378388.0, 297.0,		Term.InvFlattening,		"International 1924",			true);
        public static Spheroid Clark1858	= new Spheroid(20926348.0, 20855233.0,  0.3047972654,				"Clarke 1858",					true);
        public static Spheroid Clark1866	= new Spheroid(6378206.4,	294.9787,		Term.InvFlattening,		"Clarke 1866",					true);
        public static Spheroid Clark1880	= new Spheroid(6378249.2,	293.4660213,	Term.InvFlattening,		"Clarke 1880",					true);
        public static Spheroid Krassowski1940 = new Spheroid(6378245.0, 298.3,		Term.InvFlattening,		"Krassowski 1940",				true);	
        public static Spheroid Everest1830	= new Spheroid(6377298.556,	300.8017,		Term.InvFlattening,		"Everest 1830 (1967 def.)",		true);
        public static Spheroid GRS1980      = new Spheroid(6378137.000, 298.2572221, Term.InvFlattening, "GRS 1980", true);

        public enum Term
        {
            SemiMajor,
            SemiMinor,
            Flattening,
            InvFlattening,
            Eccentricity,
            EccentricitySquared,
        }

    }
}
