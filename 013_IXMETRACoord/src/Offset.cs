/*
 * Holds a mutable right/forward/up offset with vector arithmetic, plus nested types for polar form
 * and uncertainty. Operators copy the left operand into a new Offset and mutate that copy through
 * Add, Take or Times, so neither operand changes. Polar converts to and from range, azimuth and
 * elevation, with azimuth 0 along forward and 90° along right. Covar stores variances and
 * covariances; SD stores standard deviations scaled to the level in its percent field, plus
 * correlations, and conversions between them divide or multiply by the square of Number.NormalSDs
 * for that level.
 */
using System;

using IXMETRA.LinearAlgebra;

namespace IXMETRA.Coord
{
	public class Offset : IOffset, ICloneable
	{
		#region Fields

		public double	right;
		public double	forward;
		public double	up;

		#endregion Fields

		/// <summary>
		/// Shared instance returned by Origin; zero unless a caller changes its public fields.
		/// </summary>
		public static Offset	origin	= new Offset();

		public class Polar
		{
			#region Fields

			/// <summary>
			/// Elevation from the right-forward plane, azimuth from forward toward right, range as
			/// the offset length.
			/// </summary>
			public Angle	elevation;
			public Angle	azimuth;
			public double	range;

			#endregion Fields


			#region Ctor/Dtor
			public Polar()
			{ 
				Reset(); 
			}
			public Polar( Offset offset )
			{ 
				Set( offset ); 
			}
			public Polar( Angle elev, Angle azi, double range )
			{ 
				Set( elev, azi, range ); 
			}

			#endregion Ctor/Dtor

			#region Overloaded Operators
			/// <summary>
			/// Negates both angles and keeps the range.
			/// </summary>
			public static Polar operator -(Polar p)
			{ 
				return new Polar( -p.elevation, -p.azimuth, p.range ); 
			}
			#endregion

			public void Reset()	
			{ 
				Set( Angle.Zero, Angle.Zero, 0 ); 
			}
			public void Set(Angle elev, Angle azi, double _range) 
			{ 
				elevation = elev; 
				azimuth = azi; 
				range = _range; 
			}

			public void Set( Offset o )
			{
				// A zero offset has no direction, so the polar is reset to all zeros.
				range = o.Magnitude();
				if ( range == 0 )
				{
					Reset();
					return;
				}
				// Example: offset (1, 0, 1) gives range 1.414 and elevation arcsin(1 / 1.414) =
				// 45°; range is positive here, so up / range stays within ±1.
				azimuth = Angle.ArcTan( o.right, o.forward );
				elevation = Angle.ArcSin( o.up / range );
			}
		}


		public class Covar
		{
			#region Fields

			/// <summary>
			/// Variances and covariances in squared distance units, with no probability scaling.
			/// </summary>
			public double	rightVar;
			public double	forwardVar;
			public double	upVar;
			public double	rightForwardCovar;
			public double	rightUpCovar;
			public double	forwardUpCovar;

			#endregion Fields


			#region Ctor/Dtor
			public Covar()									{ Reset();			}
			public Covar( SD sd )							{ SetFrom( sd );	}
			#endregion Ctor/Dtor

			/// <summary>
			/// Only variances are checked; SD.SetFrom refuses a Covar that fails this.
			/// </summary>
			public bool IsInvalid() { return rightVar < 0 || forwardVar < 0 || upVar < 0; }

			public void Reset()
			{
				// Unit variances with zero covariances.
				rightVar = forwardVar = upVar = 1;
				rightForwardCovar = rightUpCovar = forwardUpCovar = 0;
			}

			public void SetFrom( SD sd )
			{
				// The deviations were scaled by k = NormalSDs(percent), so dividing by k² undoes
				// it; e.g. with k = 2 and sd.right = 4, rightVar = 4. Covariances use σ·σ·ρ with
				// the same factor.
				double SDs = Number.NormalSDs( sd.percent );
				double factor = 1 / ( SDs * SDs );
				rightVar = factor * sd.right * sd.right;
				forwardVar = factor * sd.forward * sd.forward;
				upVar = factor * sd.up * sd.up;
				rightForwardCovar = factor * sd.right * sd.forward * sd.rightForwardCorrel;
				rightUpCovar = factor * sd.right * sd.up * sd.rightUpCorrel;
				forwardUpCovar = factor * sd.forward * sd.up * sd.forwardUpCorrel;
			}

			public void GetENEllipse(Ellipse ellipse, Ellipse.Percent percent) 
			{ 
				// Only the right and forward terms feed the ellipse; up is ignored.
				ellipse.SetFrom( rightVar, forwardVar, rightForwardCovar, percent ); 
			}
			public void GetENEllipse(Ellipse ellipse) 
			{ 
				GetENEllipse( ellipse, Ellipse.Percent.CE_Percent );
			}
		}


		public class SD
		{
			#region Fields

			/// <summary>
			/// Level the right, forward and up values are currently scaled to; the correlations do
			/// not depend on it.
			/// </summary>
			public Number.NormPercent percent;
			public double			right;
			public double			forward;
			public double			up;
			public double			rightForwardCorrel;
			public double			rightUpCorrel;
			public double			forwardUpCorrel;

			#endregion Fields


			#region Ctor/Dtor
			public SD()				{ Reset();								}
			public SD( Covar covar ){ SetFrom( covar, Number.NormPercent.NormPercent_1SD );	}
			public SD( Covar covar, Number.NormPercent percent ){ SetFrom( covar, percent );	}
			#endregion Ctor/Dtor

			public void Reset()
			{
				percent = 0;
				right = forward = up = 1;
				rightForwardCorrel = rightUpCorrel = forwardUpCorrel = 0;
			}

			public bool SetFrom(Covar covar, Number.NormPercent _percent) 
			{
				if ( covar.IsInvalid() )
				{
					return false;
				}
				// The rooted values are taken to be at the zero level, from which SetPercent
				// rescales them to _percent.
				percent = 0;
				// Example: variances 4 and 9 with covariance 3 give deviations 2 and 3 and
				// correlation 3 / 6 = 0.5.
				right = Number.Root( covar.rightVar );
				forward = Number.Root( covar.forwardVar );
				up = Number.Root( covar.upVar );
				// A zero variance on either axis gives a correlation of zero.
				rightForwardCorrel = ( right * forward == 0 ) ? 0 : covar.rightForwardCovar / ( right * forward );
				rightUpCorrel = ( right * up == 0 ) ? 0 : covar.rightUpCovar / ( right * up );
				forwardUpCorrel = ( forward * up == 0 ) ? 0 : covar.forwardUpCovar / ( forward * up );
				SetPercent( _percent );
				return true;
			}
			public bool SetFrom(Covar covar) 
			{ 
				return SetFrom( covar, Number.NormPercent.NormPercent_1SD ); 
			}

			public void SetPercent(Number.NormPercent _percent)
			{
				// An equal level needs no rescaling.
				if ( percent == _percent )
				{
					return;
				}
				// Scales by the ratio of the new to the old NormalSDs value, e.g. from 1 to 2
				// doubles every deviation; correlations are scale-free and stay as they are.
				double factor = Number.NormalSDs( _percent ) / Number.NormalSDs( percent );
				percent = _percent;
				right *= factor;
				forward *= factor;
				up *= factor;
			}

			public void GetENEllipse(Ellipse ellipse, Ellipse.Percent outPercent) 
			{
				// Undoes the percent scaling to get unscaled variances, the reverse of
				// Covar.SetFrom, before building the ellipse at outPercent.
				double SDs = 1 / Number.NormalSDs( this.percent );
				double factor = SDs * SDs;
				double rightVar = factor * right * right;
				double forwardVar = factor * forward * forward;
				double rightForwardCovar = factor * right * forward * rightForwardCorrel;
				ellipse.SetFrom(rightVar, forwardVar, rightForwardCovar, outPercent);
			}
			public void GetENEllipse(Ellipse ellipse) 
			{ 
				GetENEllipse( ellipse, Ellipse.Percent.CE_Percent );
			}
		}


		#region Ctor/Dtor
		public Offset()									{ Set( 0, 0, 0 );	}
		public Offset(IOffset offset)					{ Copy( offset );	}
		public Offset(double right, double forward, double up) 
														{ Set( right, forward, up ); }
		public Offset(Polar polar)						{ Set( polar );		}
		#endregion Ctor/Dtor

		/// <summary>
		/// Returns a new Offset with the same components; the explicit interface version returns
		/// the same object typed as object.
		/// </summary>
		public Offset Clone()				 { return new Offset( this ); }
		object ICloneable.Clone()            { return Clone(); }

		#region Overloaded Operators

		/// <summary>
		/// Compares components exactly; null equals only null.
		/// </summary>
		public static bool operator ==(Offset g1, Offset g2) { return ReferenceEquals(g1, g2) || (!ReferenceEquals(g1, null) && !ReferenceEquals(g2, null) && g1.IsTheSame(g2)); }
		public static bool operator !=(Offset g1, Offset g2) { return !(g1 == g2); }

		/// <summary>
		/// Requires the exact same runtime type, so an instance of a subclass never equals a plain
		/// Offset.
		/// </summary>
		public override bool Equals(object obj)
		{
			// A null obj returns false.
			if ( ReferenceEquals(obj, null) || obj.GetType() != GetType() )
			{
				return false;
			}
			Offset other = obj as Offset;
			return IsTheSame( other );
		}

		public override int GetHashCode()
		{
			// Truncates each component to int before the XOR, so equal offsets hash alike; e.g.
			// (1.2, 3.9, 0) gives 1 ^ 3 ^ 0 = 2.
			return (int)right ^ (int)forward ^ (int)up;
		}

		public static Offset operator -(Offset off) 
		{ 
			return new Offset( -off.right, -off.forward, -off.up ); 
		}

		/// <summary>
		/// Without these Offset/Offset overloads, the two mixed IOffset overloads below would make
		/// Offset + Offset ambiguous.
		/// </summary>
		public static Offset operator +(Offset o1, Offset o2)
		{
			Offset o = new Offset( o1 );
			o.Add( o2 );
			return o;
		}

		public static Offset operator -(Offset o1, Offset o2)
		{
			Offset o = new Offset( o1 );
			o.Take( o2 );
			return o;
		}

		/// <summary>
		/// The mixed forms accept any IOffset on either side and always return a new concrete
		/// Offset.
		/// </summary>
		public static Offset operator +(IOffset o1, Offset o2)
		{
			Offset o = new Offset( o1 );
			o.Add( o2 );
			return o;
		}

		public static Offset operator -(IOffset o1, Offset o2)
		{
			Offset o = new Offset( o1 );
			o.Take( o2 );
			return o;
		}

		public static Offset operator +(Offset o1, IOffset o2)
		{
			Offset o = new Offset( o1 );
			o.Add( o2 );
			return o;
		}

		public static Offset operator -(Offset o1, IOffset o2)
		{
			Offset o = new Offset( o1 );
			o.Take( o2 );
			return o;
		}

		public static Offset operator *(Offset offset, double factor)
		{
			Offset o = new Offset( offset );
			o.Times(factor);
			return o;
		}

		/// <summary>
		/// Multiplies by the reciprocal, so a zero factor gives infinite or NaN components rather
		/// than an exception.
		/// </summary>
		public static Offset operator /(Offset offset, double factor)
		{
			Offset o = new Offset( offset );
			o.Times( 1 / factor );
			return o;
		}

		public static Offset operator *(double factor, Offset o)
		{
			return o * factor;
		}

		#endregion

		/// <summary>
		/// Exact floating-point comparison with no tolerance, against any IOffset.
		/// </summary>
		public bool IsTheSame(IOffset o) 
		{
			return right == o.Right && forward == o.Forward && up == o.Up; 
		}
		public bool IsZero 
		{ 
			get { return right == 0 && forward == 0 && up == 0; }
		}

		public double GetRight()					{ return right;			}
		public double GetForward()					{ return forward;		}
		public double GetUp()						{ return up;			}

		public void SetRight(double _right)			{ right = _right;		}
		public void SetForward(double _forward)		{ forward = _forward;	}
		public void SetUp(double _up)				{ up = _up;				}

		public static IOffset Origin
		{ 
			get { return origin;  }
		}

		public void Reset()							{ Set(0, 0, 0);			}
		public void Copy(IOffset offset) 
		{ 
			right = offset.Right; 
			forward = offset.Forward;
			up = offset.Up; 
		}
		public void Assign(IOffset offset) 
		{ 
			Copy(offset); 
		}

		public void Set(double _right, double _forward, double _up) 
		{ 
			right = _right; 
			forward = _forward;
			up = _up; 
		}
		/// <summary>
		/// Inverse of Polar.Set(Offset); e.g. range 5, elevation 0, azimuth 90° gives right 5,
		/// forward 0 within rounding, and up 0.
		/// </summary>
		public void Set(Polar polar)
		{
			double cosElev = polar.elevation.Cos;
			double sinElev = polar.elevation.Sin;
			double cosAzi = polar.azimuth.Cos;
			double sinAzi = polar.azimuth.Sin;
			right = polar.range * cosElev * sinAzi;
			forward = polar.range * cosElev * cosAzi;
			up = polar.range * sinElev;
		}

		public double Right	{ get { return right;	} set { right = value;		} }
		public double Forward { get { return forward; } set { forward = value;	} }
		public double Up	{ get { return up;		} set { up = value;			} }

		public double Dot(IOffset o)	
		{ 
			return right * o.Right + forward * o.Forward + up * o.Up; 
		}

		/// <summary>
		/// Ignores the up component.
		/// </summary>
		public double Dot2D(IOffset o)	
		{ 
			return right * o.Right + forward * o.Forward; 
		}

		/// <summary>
		/// Right-handed in (right, forward, up) order: right (1,0,0) crossed with forward (0,1,0)
		/// gives up (0,0,1).
		/// </summary>
		public Offset Cross(IOffset o)
		{
			return new Offset(forward * o.Up - up * o.Forward,
					   up * o.Right - right * o.Up,
					   right * o.Forward - forward * o.Right);
		}

		public void Times(double factor)
		{
			right *= factor;
			forward *= factor;
			up *= factor;
		}

		public void Add(IOffset o)
		{
			right += o.Right;
			forward += o.Forward;
			up += o.Up;
		}

		public void Take(IOffset o)
		{
			right -= o.Right;
			forward -= o.Forward;
			up -= o.Up;
		}

		public double Magnitude()					{ return Number.Root( right * right + forward * forward + up * up );	}

		public double Distance()					{ return Magnitude();								}
		public double Distance2D()					{ return Number.Root(right * right + forward * forward); }

		/// <summary>
		/// Same call as Polar.Set(Offset), so both give the same azimuth.
		/// </summary>
		public Angle CalcAzimuth()
		{
			return Angle.ArcTan(right, forward);
		}

		/// <summary>
		/// Uses ArcTan of up against horizontal distance rather than ArcSin, so it needs no total
		/// length; e.g. (3, 4, 5) has horizontal 5 and elevation 45°.
		/// </summary>
		public Angle CalcElevation()
		{
			double dist = Distance2D();
			return Angle.ArcTan(up, dist);
		}

		/// <summary>
		/// Discards the length.
		/// </summary>
		public bool Normalise()		{ double magnitude = 0; return Normalise( ref magnitude ); }
		/// <summary>
		/// A zero vector is left unchanged and gives false; otherwise the offset is scaled to unit
		/// length. Either way, magnitude receives the length before scaling.
		/// </summary>
		public bool Normalise(ref double magnitude)
		{
			magnitude = Magnitude();
			if ( magnitude == 0 )
			{
				return false;
			}
			right /= magnitude;
			forward /= magnitude;
			up /= magnitude;
			return true;
		}

		public IOffset Reciprocal
		{
			get
			{
				// A new negated copy, like unary minus but typed as IOffset.
				return new Offset(-right, -forward, -up);
			}
		}

		public override string ToString()
		{
			// Uses the current culture's number format, so the decimal separator can itself be a
			// comma.
			return string.Format("{0}, {1}, {2}", right, forward, up);
		}
	}
}
