/*
 * Holds an east, north and height position and does vector arithmetic with it, together with
 * nested types for the vectors between positions, spherical directions, error estimates and line
 * crossings. Subtracting two positions yields a Delta and adding a Delta yields a new position;
 * heading-relative offsets are rotated into a Delta before being added, and a Delta can be rotated
 * back into an offset. Covar holds variances and covariances and SD holds standard deviations with
 * correlations at a confidence level; each converts into the other and both produce east-north
 * error ellipses. Grid and SD also write themselves as fixed-length byte sequences.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.Coord
{
/// <summary>
/// Grid is mutable: Set, Copy, Reset and Add(Delta) change this instance, while the operators and
/// static helpers return new instances. The raw fields are XmlIgnore, so XML serialisation goes
/// through the East, North and Height properties instead.
/// </summary>
public class Grid : IRegularClass<Grid>, ICloneable, IFlattenable
{
   //--------------------------------------------------------
   //                        Data
   //--------------------------------------------------------
   [XmlIgnore]
   public double east;

   [XmlIgnore]
   public double north;

   [XmlIgnore]
   public double height;


   //--------------------------------------------------------
   //                  Constructor(s) etc.
   //--------------------------------------------------------
   public Grid()
   {
      Set(0,0,0);
   }

   public Grid(Grid grid)
   {
      // Values are copied, so later changes to grid do not reach this one.
      Copy(grid);
   }

   public Grid(double east, double north)
   {
      // Height defaults to zero.
      Set(east, north, 0);
   }

   public Grid(double east, double north, double height)
   {
      Set(east, north, height);
   }

   //------------------------------------
   //             Clone
   //------------------------------------
   public Grid Clone()
   {
      return new Grid(this);
   }

   //------------------------------------
   //             Default
   //------------------------------------
   public Grid CreateDefault()
   {
      return new Grid();
   }

   public void SetToDefault()
   {
      Reset();
   }

   object ICloneable.Clone()
   {
      return Clone();
   }

   //-------------------------------------------------------
   //                Comparison
   //-------------------------------------------------------
   public static bool operator == (Grid g1, Grid g2)
   {
      return IsTheSame(g1, g2);
   }

   public static bool operator != (Grid g1, Grid g2)
   {
      return !IsTheSame(g1, g2);
   }

   /// <summary>
   /// Both null or the same instance count as equal and a single null is unequal, so the instance
   /// IsTheSame is only reached with two real grids.
   /// </summary>
   private static bool IsTheSame(Grid g1, Grid g2)
   {
      if (ReferenceEquals(g1, g2))
      {
         return true;
      }

      if (ReferenceEquals(g1, null) || ReferenceEquals(g2, null))
      {
         return false;
      }

      return g1.IsTheSame(g2);
   }

   public override bool Equals(object obj)
   {
      // Unlike ==, a null or non-Grid argument is simply unequal here. The comparison is exact on
      // all three doubles, so positions differing only by rounding are not equal.
      Grid g = obj as Grid;

      if (null == g)
         return false;

      return IsTheSame(g);
   }

   public override int GetHashCode()
   {
      // XOR of the three component hashes; equal grids hash alike, and grids with east and north
      // swapped collide too, which Equals still tells apart.
      return east.GetHashCode() ^ north.GetHashCode() ^ height.GetHashCode();
   }

   //-------------------------------------------------------
   //                Grid arithmetic
   //-------------------------------------------------------
   public static Delta operator - (Grid a, Grid b)
   {
      // a minus b is the vector from b to a: (10,20,5) minus (4,8,5) gives a Delta of (6,12,0).
      return new Delta(a.east - b.east, a.north - b.north, 
                       a.height - b.height);
   }

   public static Grid operator + (Grid a, Delta d)
   {
      return Add(a, d);
   }

   public static Grid operator - (Grid a, Delta d)
   {
      // Subtracting a Delta adds its negation; neither a nor d is changed.
      return Add(a, -d);
   }

   //------------------------ 
   public static Delta RotateOffset(IOffset offset, Heading heading)
   {
      // The heading turns the offset's right and forward parts into east and north; see
      // Delta.Set(IOffset, Heading).
      return new Delta(offset, heading);
   }

   //------------------------ 
   public Offset CalcOffsetTo(Grid grid, Heading heading)
   {
      // grid-this points from this position to grid, so the result says where grid lies relative
      // to this position when facing heading.
      Delta delta = grid-this;
      return delta.CalcOffsetAt(heading);
   }

   //------------------------ 
   public Grid ApplyOffset(IOffset offset, Heading heading)
   {
      return this+RotateOffset(offset, heading);
   }

   //------------------------ 
   public Grid ApplyOffset(IOffset offset, Heading heading, PitchRoll pr)
   {
      // pr changes the offset first and the heading rotation acts on what pr returns, so the two
      // steps cannot be swapped.
      Offset offset2 = pr.ApplyTo(offset);
      return this+RotateOffset(offset2, heading);
   }

   //------------------------ 
   public bool IsTheSame(Grid g)
   {
      // Exact floating-point comparison of all three values; g must not be null.
      return east == g.east && 
             north == g.north && 
             height == g.height;
   }

   //--------------------------------------------------------
   //                  Set and get
   //--------------------------------------------------------
   public double GetEast()
   {
      return east;
   }

   public double GetNorth()
   {
      return north;
   }

   public double GetHeight()
   {
      return height;
   }

   //------------------------ 
   public void SetEast(double _east)
   {
      east = _east;
   }

   public void SetNorth(double _north)
   {
      north = _north;
   }

   public void SetHeight(double _height)
   {
      height = _height;
   }

   //------------------------ 
   public double East
   {
      get {return east;}
      set {east = value;}
   }

   public double North
   {
      get {return north;}
      set {north = value;}
   }

   public double Height
   {
      get {return height;}
      set {height = value;}
   }

   //--------------------------------------------------------
   //                  Basic operations
   //--------------------------------------------------------
   public void Reset()
   {
      Set(0,0,0);
   }


   public void Copy(Grid grid)
   {
      east = grid.east;
      north = grid.north;
      height = grid.height;
   }

   /// <summary>
   /// The two-value form sets height to 0 rather than keeping the current height.
   /// </summary>
   public void Set(double _east, double _north)
   {
      Set(_east, _north, 0);
   }

   public void Set(double _east, double _north, double _height)
   {
      east = _east;
      north = _north;
      height = _height;
   }

   //--------------------------------------------------------
   //                  Grid_Delta operations
   //--------------------------------------------------------
   public static Delta Subtract(Grid one, Grid two)
   {
      // Gives the same result as the Grid minus Grid operator.
      return new Delta(one.east - two.east,
                        one.north - two.north,
                        one.height - two.height);
   }

   public static Grid Add(Grid one, Delta delta)
   {
      return new Grid(one.east + delta.dEast,
                       one.north + delta.dNorth,
                       one.height + delta.dHeight);
   }

   public Delta Subtract(Grid g)
   {
      return new Delta(east - g.east,
                        north - g.north,
                        height - g.height);
   }

   //------------------------
   public void Add(Delta delta)
   {
      // Changes this grid in place, unlike the static Add and the + operator, which build a new
      // Grid.
      east += delta.dEast;
      north += delta.dNorth;
      height += delta.dHeight;
   }

   //------------------------
   public Grid Apply(Offset offset, Heading heading)
   {
      // Same result as ApplyOffset(offset, heading), built through the static Add.
      return Add(this, new Delta(offset, heading));
   }

   //------------------------
   public Grid Remove(Offset offset, Heading heading)
   {
      // Negating the delta reverses right, forward and up, undoing Apply on the plan position
      // and the height.
      return Add(this, -new Delta(offset, heading));
   }

   //------------------------
   public double DistanceTo(Grid grid)
   {
      // Includes the height difference, while HorizontalDistanceTo leaves it out: from (0,0,0) to
      // (3,4,12) they give 13 and 5.
      return (this-grid).Distance;
   }

   //------------------------
   public double HorizontalDistanceTo(Grid grid)
   {
      return (this-grid).Distance2D;
   }

   //------------------------
   public Heading HeadingTo(Grid grid)
   {
      // The direction from this position toward grid uses only the east and north parts of the
      // difference.
      Delta d = grid-this;
      return d.Azimuth.AsHeading;
   }

   //--------------------------------------------------------
   //                        Misc
   //--------------------------------------------------------
   public override string ToString()
   {
      return east+", "+north+", "+height;
   }

   //--------------------------------------------------------
   //                       IFlattenable
   //--------------------------------------------------------
   public int BytesRequired
   {
      // Three doubles of eight bytes each, written and read in the order east, north, height.
      get {return 24;}
   }

   public bool Decode(Bytes bytes)
   {
      Stream stream = new BytesReader(bytes);
      // The ByteOrder.PC reader matches the ByteOrder.PC writer in Encode, so the doubles
      // round-trip.
      OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
      return ReadFrom(reader);
   }

   public Bytes Encode()
   {
      Bytes bytes = new Bytes();
      // Reserving capacity only sizes the buffer; the content still comes from WriteTo.
      bytes.Capacity = BytesRequired;
      Stream stream = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
      WriteTo(writer);
      return bytes;
   }

   //--------------------------------------------------------
   public bool ReadFrom(BinaryReader reader)
   {
      try
      {
         east = reader.ReadDouble();
         north = reader.ReadDouble();
         height = reader.ReadDouble();
      }
      catch(Exception)
      {
         // Any read failure, such as too few bytes, resets the grid to 0,0,0, so no partly read
         // position is left.
         Reset();
         return false;
      }

      return true;
   }

   //--------------------------------------------------------
   public void WriteTo(BinaryWriter writer)
   {
      writer.Write(east);
      writer.Write(north);
      writer.Write(height);
   }

   //--------------------------------------------------------
   //                      Contained type(s)
   //--------------------------------------------------------
   //******************************
   //      Class declaration
   //******************************
   public class Delta
   {
      //--------------------------------------------------------
      //                        Data
      //--------------------------------------------------------
      public double dEast;
      public double dNorth;
      public double dHeight;

      //--------------------------------------------------------
      //                  Constructor(s) etc.
      //--------------------------------------------------------
      public Delta()
      {
         // A new Delta is the zero vector.
         Set(0,0,0);
      }

      public Delta(Delta delta)
      {
         Copy(delta);
      }

      public Delta(Grid.Polar polar)
      {
         Set(polar);
      }

      public Delta(double dEast, double dNorth, double dHeight)
      {
         Set(dEast, dNorth, dHeight);
      }

      public Delta(IOffset offset, Heading heading)
      {
         Set(offset, heading);
      }

      public Delta(double distance, Heading heading)
      {
         Set(distance, heading);
      }

      //--------------------------------------------------------
      //                         Operators
      //--------------------------------------------------------
      public static Delta operator - (Delta delta)
      {
         // Negation flips all three parts, giving the same values as Reverse.
         return new Delta(-delta.dEast, -delta.dNorth, -delta.dHeight);
      }

      public static Delta operator + (Delta one, Delta two)
      {
         // Both binary operators copy one first, so neither operand is changed.
         Delta delta = new Delta(one);
         delta.Add(two);
         return delta;
      }

      public static Delta operator - (Delta one, Delta two)
      {
         Delta delta = new Delta(one);
         delta.Add(-two);
         return delta;
      }

      public static Delta operator * (Delta delta, double factor)
      {
         Delta d = new Delta(delta);
         d.Times(factor);
         return d;
      }

      //------------------------ 
      public static Delta operator / (Delta delta, double factor)
      {
         Delta d = new Delta(delta);
         // Division multiplies by the reciprocal; a zero factor yields infinite or NaN components
         // under double arithmetic rather than an exception.
         d.Times(1/factor);
         return d;
      }

      //------------------------ 
      public static Delta operator * (double factor, Delta delta)
      {
         return delta*factor;
      }

      //------------------------ 
      public Delta Reverse()
      {
         Delta delta = new Delta(this);
         delta.dEast = -dEast;
         delta.dNorth = -dNorth;
         delta.dHeight = -dHeight;
         return delta;
      }

      //--------------------------------------------------------
      //             Basic contents operations
      //--------------------------------------------------------
      public void Reset()
      {
         Set(0,0,0);
      }


      public void Copy(Delta delta)
      {
         dEast = delta.dEast;
         dNorth = delta.dNorth;
         dHeight = delta.dHeight;
      }

      public void Set(double _dEast, double _dNorth, double _dHeight)
      {
         dEast = _dEast;
         dNorth = _dNorth;
         dHeight = _dHeight;
      }

      public void Set(IOffset offset, Heading heading)
      {
         // Right and forward are rotated into east and north with the heading's Cos and Sin, and
         // up becomes the height change. With Cos 0 and Sin 1, right 2 and forward 3 give dEast 3
         // and dNorth -2.
         double cos = heading.Cos;
         double sin = heading.Sin;

         dEast = offset.Right*cos + offset.Forward*sin;
         dNorth = -offset.Right*sin + offset.Forward*cos;
         dHeight = offset.Up;
      }

      public void Set(double distance, Heading heading)
      {
         // Sin goes to east and Cos to north: distance 10 with Cos 0.6 and Sin 0.8 gives dEast 8
         // and dNorth 6, and the height change is set to 0.
         double cos = heading.Cos;
         double sin = heading.Sin;

         dEast = distance*sin;
         dNorth = distance*cos;
         dHeight = 0;
      }

      public void Set(Polar polar)
      {
         // The horizontal length is range times the elevation Cos, split into east and north by
         // the azimuth. Range 10 with elevation Cos 0.8 and Sin 0.6 and azimuth Cos 1 and Sin 0
         // gives (0, 8, 6).
         double elevCos = polar.elevation.Cos;
         double elevSin = polar.elevation.Sin;

         double aziCos = polar.azimuth.Cos;
         double aziSin = polar.azimuth.Sin;

         dEast = polar.range*elevCos*aziSin;
         dNorth = polar.range*elevCos*aziCos;
         dHeight = polar.range*elevSin;
      }

      //------------------------ 
      public double Component(Heading heading)
      {
         // Returns the length along heading, which is the forward part Set(IOffset, Heading) would
         // have produced, while NormalComponent returns the right part. For dEast 3 and dNorth -2
         // with Cos 0 and Sin 1 they give 3 and 2, recovering forward 3 and right 2.
         double cos = heading.Cos;
         double sin = heading.Sin;
         return sin*dEast + cos*dNorth;
      }

      //------------------------ 
      public double NormalComponent(Heading heading)
      {
         double cos = heading.Cos;
         double sin = heading.Sin;
         return cos*dEast - sin*dNorth;
      }

      //------------------------ 
      public Delta RotateBy(SAngle angle)
      {
         // Height passes through unchanged; only east and north go through the rotator.
         AngleRotator ar = new AngleRotator(angle);
         double e = dEast;
         double n = dNorth;
         ar.Rotate(ref e, ref n);
         return new Delta(e, n, dHeight);
      }

      //------------------------ 
      public Offset CalcOffsetAt(Heading heading)
      {
         // East and north are rotated by the heading into right and forward, while the height
         // change becomes the up part unchanged.
         AngleRotator ar = new AngleRotator(heading);
         double right = dEast;
         double forward = dNorth;
         ar.RotateBack(ref right, ref forward);
         return new Offset(right, forward, dHeight);
      }

      //--------------------------------------------------------
      //                    Maths functions
      //--------------------------------------------------------
      public double Dot(Delta delta)
      {
         return dEast*delta.dEast + dNorth*delta.dNorth + dHeight*delta.dHeight;
      }

      //------------------------
      public double Dot2D(Delta delta)
      {
         // Heights are ignored.
         return dEast*delta.dEast + dNorth*delta.dNorth;
      }

      //------------------------
      public Delta Cross(Delta delta)
      {
         // Cross product with east, north and height as x, y and z: (1,0,0) crossed with (0,1,0)
         // gives (0,0,1).
         return new Delta(dNorth*delta.dHeight - dHeight*delta.dNorth,
                           dHeight*delta.dEast - dEast*delta.dHeight,
                           dEast*delta.dNorth - dNorth*delta.dEast);
      }
      
      //------------------------
      public void Times(double factor)
      {
         // Scales in place; the * and / operators copy first and then call this.
         dEast *= factor;
         dNorth *= factor;
         dHeight *= factor;
      }

      //------------------------
      public void Add(Delta delta)
      {
         dEast += delta.dEast;
         dNorth += delta.dNorth;
         dHeight += delta.dHeight;
      }

      //------------------------
      public double Magnitude
      {
         // Distance returns this same value, while Distance2D leaves height out.
         get {return Number.Pythag(dEast, dNorth, dHeight);}
      }

      //------------------------
      public double Distance
      {
         get {return Magnitude;}
      }
   
      //------------------------
      public double Distance2D
      {
         get {return Number.Pythag(dEast, dNorth);}
      }
   
      //------------------------
      public Angle Azimuth
      {
         get
         {
            return Angle.ArcTan(dEast, dNorth);
         }
      }

      //------------------------
      public Angle Elevation
      {
         get
         {
            // The height change and the horizontal length are passed together, so for (3,4,5) both
            // arguments are 5.
            double dist2D = Distance2D;
            return Angle.ArcTan(dHeight, dist2D);
         }
      }

      //------------------------
      public Heading HAzimuth
      {
         get{return SAngle.ArcTan(dEast, dNorth).AsHeading;}
      }
   
      //------------------------
      public Degree DElevation
      {
         get
         {
            double dist2D = Distance2D;
            return SAngle.ArcTan(dHeight, dist2D).AsDegree;
         }
      }

      //------------------------
      public bool Normalise()
      {
         double magnitude = 0.0;
         return Normalise(ref magnitude);
      }

      //------------------------
      public bool Normalise(ref double magnitude)
      {
         magnitude = Magnitude;

         // A zero vector has no direction to scale, so it is left as is and false is returned,
         // with magnitude reported as 0.
         if (magnitude == 0.0)
         {
            return false;
         }

         // Dividing each part by the length gives unit length up to rounding: (3,4,0) becomes
         // (0.6,0.8,0).
         dEast /= magnitude;
         dNorth /= magnitude;
         dHeight /= magnitude;
         return true;
      }

      //--------------------------------------------------------
      //                    Set and get
      //--------------------------------------------------------
      public double DEast
      {
         get {return dEast;}
         set {dEast = value;}
      }
   
      public double DNorth
      {
         get {return dNorth;}
         set {dNorth = value;}
      }
   
      public double DHeight
      {
         get {return dHeight;}
         set {dHeight = value;}
      }
   
      //--------------------------------------------------------
      //                        Misc
      //--------------------------------------------------------
      public override string ToString()
      {
         return dEast+", "+dNorth+", "+dHeight;
      }
   }
   
   //******************************
   //      Class declaration
   //******************************
   public class Polar
   {
      //--------------------------------------------------------
      //                        Data
      //--------------------------------------------------------
      public SAngle elevation;
      public SAngle azimuth;
      public double range;

      //--------------------------------------------------------
      //                  Constructor(s) etc.
      //--------------------------------------------------------
      public Polar()
      {
         // Starts with zero angles and zero range.
         Reset();
      }

      //------------------------
      public Polar(Delta delta)
      {
         Set(delta);
      }

      //------------------------
      public Polar(SAngle elev, SAngle azi, double range)
      {
         Set(elev, azi, range);
      }

      //--------------------------------------------------------
      //                         Operators
      //--------------------------------------------------------
      public static Polar operator - (Polar pol)
      {
         // Both angles are negated while the range is kept.
         return new Polar(-pol.elevation, -pol.azimuth, pol.range);
      }

      //--------------------------------------------------------
      //                     Basic manipulation
      //--------------------------------------------------------
      public void Reset()
      {
         Set(SAngle.Zero, SAngle.Zero, 0);
      }

      //------------------------
      public void Set(SAngle elev, SAngle azi, double _range)
      {
         elevation = elev;
         azimuth = azi;
         range = _range;
      }

      //------------------------
      public void Set(Delta delta)
      {
         // The inverse of Delta.Set(Polar): range is the full three-dimensional length, and
         // elevation comes from the height change over that range.
         range = delta.Magnitude;

         // A zero-length delta has no direction and dHeight/range would divide by zero, so the
         // angles are zeroed instead.
         if (range == 0)
         {
            Reset();
            return;
         }

         azimuth = SAngle.ArcTan(delta.dEast, delta.dNorth);
         // For the delta (0,8,6) the range is 10 and the value passed to ArcSin is 0.6.
         elevation = SAngle.ArcSin(delta.dHeight/range);
      }

      //--------------------------------------------------------
      //                    Set and get
      //--------------------------------------------------------
      public SAngle Elevation
      {
         get {return elevation;}
         set {elevation = value;}
      }
   
      public SAngle Azimuth
      {
         get {return azimuth;}
         set {azimuth = value;}
      }
   
      public double Range
      {
         get {return range;}
         set {range = value;}
      }
   
      //--------------------------------------------------------
      //                        Misc
      //--------------------------------------------------------
      public override string ToString()
      {
         return elevation+", "+azimuth+", "+range;
      }
   }
   
   //******************************
   //      Class declaration
   //******************************
   public class Covar
   {
      /// <summary>
      /// Variances along east, north and height; the three covariances pair those axes. Reset sets
      /// unit variances with zero covariances.
      /// </summary>
      public double eastVar;
      public double northVar;
      public double heightVar;

      public double eastNorthCovar;
      public double eastHeightCovar;
      public double northHeightCovar;

      //------------------------
      public Covar()
      {
         Reset();
      }

      public Covar(SD sd)
      {
         SetFrom(sd);
      }

      public Covar(double pdop, double measSD)
      {
         // PDOP squared times the measurement variance is the total variance, split a quarter to
         // east, a quarter to north and half to height. PDOP 2 with measSD 3 gives 36, so 9, 9 and
         // 18.
         double measVar = measSD*measSD;
         double temp = pdop*pdop*measVar;
         eastVar = 0.25*temp;
         northVar = 0.25*temp;
         heightVar = 0.5*temp;
         eastNorthCovar = 0;
         eastHeightCovar = 0;
         northHeightCovar = 0;
      }

      public Covar(double hdop, double vdop, double measSD)
      {
         // HDOP squared times the measurement variance is split evenly between east and north, and
         // height uses VDOP alone. HDOP 2, VDOP 3 and measSD 1 give 2, 2 and 9.
         double measVar = measSD*measSD;
         double temp = hdop*hdop*measVar;
         eastVar = 0.5*temp;
         northVar = 0.5*temp;
         heightVar = vdop*vdop*measVar;
         eastNorthCovar = 0;
         eastHeightCovar = 0;
         northHeightCovar = 0;
      }

      //------------------------
      public bool IsInvalid()
      {
         // Only negative variances count as invalid; covariances are not checked.
         return (eastVar < 0 || northVar < 0 || heightVar < 0);
      }

      //------------------------
      public void Reset()
      {
         eastVar = 1.0;
         northVar = 1.0;
         heightVar = 1.0;
         eastNorthCovar = 0.0;
         eastHeightCovar = 0.0;
         northHeightCovar = 0.0;
      }

      //------------------------
      public void SetFrom(Grid.SD sd)
      {
         // The SDs in sd carry the factor Number.NormalSDs gives for sd.percent, so dividing by
         // that factor squared turns them back into variances. A factor of 2 and an east SD of 4
         // give an eastVar of 4. Each covariance is two SDs times their correlation, scaled the
         // same way.
         double factor = Number.NormalSDs(sd.percent);
         double comp = 1.0/(factor*factor);
         eastVar = comp*sd.east*sd.east;
         northVar = comp*sd.north*sd.north;
         heightVar = comp*sd.height*sd.height;
         eastNorthCovar = comp*sd.east*sd.north*sd.eastNorthCorrel;
         eastHeightCovar = comp*sd.east*sd.height*sd.eastHeightCorrel;
         northHeightCovar = comp*sd.north*sd.height*sd.northHeightCorrel;
      }

      //------------------------
      public void GetENEllipse(Ellipse ellipse, 
                               Ellipse.Percent percent)
      {
         // Only the east-north terms are passed, so height does not affect the ellipse.
         ellipse.SetFrom(eastVar, northVar, eastNorthCovar, percent);
      }

      //------------------------
      public void GetENEllipse(Ellipse ellipse)
      {
         GetENEllipse(ellipse, Ellipse.Percent.PE);
      }

      //-------------------------
      public override string ToString()
      {
         // Formatting goes through SD at the PE level, which SD(Covar) uses by default.
         SD sd = new SD(this);
         return sd.ToString();
      }
   }
   
   //******************************
   //      Class declaration
   //******************************
   public class SD : IRegularClass<SD>, ICloneable, IFlattenable
   {
      //------------------------------------
      //              Data
      //------------------------------------
      public Number.NormPercent percent;
   
      /// <summary>
      /// Standard deviations at the scale set by percent; SetPercent rescales them but leaves the
      /// unitless correlations unchanged.
      /// </summary>
      public double east;
      public double north;
      public double height;
   
      public double eastNorthCorrel;
      public double eastHeightCorrel;
      public double northHeightCorrel;
   
      //------------------------------------
      //           Cons*tructors
      //------------------------------------
      public SD()
      {
         Reset();
      }

      public SD(Grid.Covar covar)
      {
         SetFrom(covar);
      }

      public SD(Grid.Covar covar, Number.NormPercent percent)
      {
         SetFrom(covar, percent);
      }

      public SD(SD sd)
      {
         Copy(sd);
      }

      //------------------------------------
      //             Clone
      //------------------------------------
      public SD Clone()
      {
         return new SD(this);
      }
   
      //------------------------------------
      //             Default
      //------------------------------------
      public void Copy(SD sd)
      {
         percent = sd.percent;
         east = sd.east;
         north = sd.north;
         height = sd.height;
         eastNorthCorrel = sd.eastNorthCorrel;
         eastHeightCorrel = sd.eastHeightCorrel;
         northHeightCorrel = sd.northHeightCorrel;
      }

      public SD CreateDefault()
      {
         return new SD();
      }
   
      public void SetToDefault()
      {
         Reset();
      }
   
      object ICloneable.Clone()
      {
         return Clone();
      }
   
      //------------------------------------
      //             Reset
      //------------------------------------
      public void Reset()
      {
         // Unit SDs with no correlation, at the NoPercent level.
         percent = Number.NormPercent.NoPercent;
         east = 1.0;
         north = 1.0;
         height = 1.0;
         eastNorthCorrel = 0.0;
         eastHeightCorrel = 0.0;
         northHeightCorrel = 0.0;
      }
   
      //------------------------------------
      //             Set from
      //------------------------------------
      public bool SetFrom(Grid.Covar covar, Number.NormPercent _percent)
      {
         // Negative variances are rejected before roots are taken, leaving the current fields
         // unchanged.
         if (covar.IsInvalid())
         {
            return false;
         }

         // The roots are labelled NoPercent so that SetPercent rescales them from that level to
         // the requested one.
         percent = Number.NormPercent.NoPercent;

         east = Number.Root(covar.eastVar);
         north = Number.Root(covar.northVar);
         height = Number.Root(covar.heightVar);

         // A zero SD on either axis gives a correlation of zero.
         eastNorthCorrel = (east*north == 0) ? 0 : covar.eastNorthCovar/(east*north);
         eastHeightCorrel = (east*height == 0) ? 0 : covar.eastHeightCovar/(east*height);
         northHeightCorrel = (north*height == 0) ? 0 : covar.northHeightCovar/(north*height);

         SetPercent(_percent);
         return true;
      }

      //------------------------------------
      public bool SetFrom(Grid.Covar covar)
      {
         return SetFrom(covar, Number.NormPercent.PE);
      }
   
      //------------------------------------
      //        Set percent and normalise
      //------------------------------------
      public void SetPercent(Number.NormPercent _percent)
      {
         // Nothing is done when the level already matches.
         if (percent == _percent)
         {
            return;
         }

         // Ratio of the new to the old scale factor: an old factor of 1 and a new one of 2 double
         // every SD, so 3 becomes 6.
         double factor = Number.NormalSDs(_percent)/Number.NormalSDs(percent);

         percent = _percent;
         east *= factor;
         north *= factor;
         height *= factor;
      }
   
      //------------------------------------
      //             Get ellipse
      //------------------------------------
      public void GetENEllipse(Ellipse ellipse, Ellipse.Percent outPercent)
      {
         // The percent scaling is undone so the ellipse gets plain variances and covariance, and
         // then outPercent is applied; height terms are not used.
         double factor = 1.0/Number.NormalSDs(percent);
         double comp = factor*factor;
         double eVar = comp*east*east;
         double nVar = comp*north*north;
         double eNCor = comp*east*north*eastNorthCorrel;
         ellipse.SetFrom(eVar, nVar, eNCor, outPercent);
      }

      //------------------------------------
      public void GetENEllipse(Ellipse ellipse)
      {
         GetENEllipse(ellipse, Ellipse.Percent.PE);
      }

      //--------------------------------------------------------
      //                       IFlattenable
      //--------------------------------------------------------
      public int BytesRequired
      {
         // One byte for percent plus six doubles of eight bytes each: 1 + 48 = 49.
         get {return 49;}
      }

      public bool Decode(Bytes bytes)
      {
         Stream stream = new BytesReader(bytes);
         OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
         return ReadFrom(reader);
      }

      public Bytes Encode()
      {
         Bytes bytes = new Bytes();
         bytes.Capacity = BytesRequired;
         Stream stream = new BytesWriter(bytes);
         OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
         WriteTo(writer);
         return bytes;
      }

      //--------------------------------------------------------
      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            // Percent comes back from the single byte WriteTo writes, cast to the enum.
            percent = (Number.NormPercent)reader.ReadByte();
            east = reader.ReadDouble();
            north = reader.ReadDouble();
            height = reader.ReadDouble();
            eastNorthCorrel = reader.ReadDouble();
            eastHeightCorrel = reader.ReadDouble();
            northHeightCorrel = reader.ReadDouble();
         }
         catch(Exception)
         {
            // Fields read before the failure keep their new values; unlike Grid.ReadFrom, nothing
            // is reset here.
            return false;
         }

         return true;
      }

      //--------------------------------------------------------
      public void WriteTo(BinaryWriter writer)
      {
         writer.Write((byte)percent);
         writer.Write(east);
         writer.Write(north);
         writer.Write(height);
         writer.Write(eastNorthCorrel);
         writer.Write(eastHeightCorrel);
         writer.Write(northHeightCorrel);
      }

      //--------------------------------------------------------
      //                        Misc
      //--------------------------------------------------------
      public override string ToString()
      {
         System.Text.StringBuilder sb = new System.Text.StringBuilder();

         // Each value gets four decimals and a trailing space; percent is not shown.
         sb.AppendFormat("e:{0:F4} ", east);
         sb.AppendFormat("n:{0:F4} ", north);
         sb.AppendFormat("h:{0:F4} ", height);
         sb.AppendFormat("eN:{0:F4} ", eastNorthCorrel);
         sb.AppendFormat("eH:{0:F4} ", eastHeightCorrel);
         sb.AppendFormat("nH:{0:F4} ", northHeightCorrel);
         return sb.ToString();
      }
   }
   
   //******************************
   //      Class declaration
   //******************************
   public class Intercept
   {
      /// <summary>
      /// Failed starts true and Exists false, so an early return from the constructor leaves a
      /// failed result whose Where is null.
      /// </summary>
      private bool exists = false;
      private bool failed = true;
      private double alpha = 0;
      private double beta = 0;
      private Grid grid;
      private double betaHeight;
   
      public Intercept(Grid start, Delta toEnd, 
                       Grid lineStart, Delta lineToEnd)
      {
         // A first segment with no horizontal extent has no direction to intersect with.
         if (toEnd.dEast == 0 && toEnd.dNorth == 0)
         {
            return;
         }
   
         // Solves start + alpha*toEnd = lineStart + beta*lineToEnd in east and north. U minus V is
         // the cross product of toEnd with start minus lineStart, and W is the cross product of
         // toEnd with lineToEnd.
         double U = start.north*toEnd.dEast - start.east*toEnd.dNorth;
         double V = lineStart.north*toEnd.dEast - lineStart.east*toEnd.dNorth;
         double W = toEnd.dEast*lineToEnd.dNorth - toEnd.dNorth*lineToEnd.dEast;
   
         // W is zero when the two directions are parallel, so there is no single crossing point.
         if (W == 0)
         {
            return;
         }
   
         beta = (U-V)/W;
   
         // alpha is divided by whichever of east or north toEnd actually moves in; the first check
         // ensures at least one of them is nonzero.
         if (toEnd.dEast != 0)
         {
            alpha = (lineStart.east - start.east + beta*lineToEnd.dEast)/toEnd.dEast;
         }
         else
         {
            alpha = (lineStart.north - start.north + beta*lineToEnd.dNorth)/toEnd.dNorth;
         }
   
         // Start (0,0), toEnd (10,0), lineStart (5,-5) and lineToEnd (0,10) give U 0, V -50, W
         // 100, beta 0.5 and alpha 0.5, so Where is (5,0). Where takes its height from the first
         // segment and BetaHeight from the second.
         grid = start + alpha*toEnd;
         betaHeight = lineStart.height + beta*lineToEnd.dHeight;
         // The lines do cross, so Succeeded is true even when the crossing lies outside either
         // segment.
         failed = false;
   
         // Exists needs both parameters within 0 to 1, meaning the crossing lies on both segments,
         // end points included.
         if (beta < 0 || beta > 1)
         {
            return;
         }

         if (alpha < 0 || alpha > 1)
         {
            return;
         }

         exists = true;
      }
   
      //------------------------
      public bool Exists
      {
         get {return exists;}
      }
   
      //------------------------
      public bool Succeeded
      {
         get {return !failed;}
      }
   
      //------------------------
      public bool Failed
      {
         get {return failed;}
      }
   
      //------------------------
      public double Alpha
      {
         get {return alpha;}
      }
   
      //------------------------
      public double Beta
      {
         get {return beta;}
      }
   
      //------------------------
      public Grid Where
      {
         get {return grid;}
      }
   
      //------------------------
      public double BetaHeight
      {
         get {return betaHeight;}
      }
   }
   
   //--------------------------------------------------------
   //                        Statics
   //--------------------------------------------------------
   public static Grid Origin = new Grid();
}
}
