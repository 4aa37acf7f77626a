using System;

namespace IXMETRA.Coord
{
	/// <summary>
	/// Base class for mapping between grid, geographic and ECEF positions on one spheroid.
	/// </summary>
	public abstract class Projection
	{
		private Spheroid spheroid;

		public Projection()									{ spheroid = Spheroid.WGS84;	}
		public Projection(Spheroid _spheroid)				{ spheroid = _spheroid;			}
		public abstract Projection Clone();

		#region Comparison tests
		public static bool operator ==(Projection proj1, Projection proj2) { return IsTheSameAs(proj1, proj2); }
		public static bool operator !=(Projection proj1, Projection proj2) { return !IsTheSameAs(proj1, proj2); }

		public override bool Equals(object obj)
		{
			// A null obj returns false, matching the == operator, which handles nulls.
			if ( object.ReferenceEquals( obj, null ) || GetType() != obj.GetType() )
			{
				return false;
			}
			Projection other = obj as Projection;
			return IsTheSameAs( this, other );
		}

		public override int GetHashCode()
		{
			return spheroid.GetHashCode();
		}
		#endregion

		public static bool IsTheSameAs(Projection proj1, Projection proj2)
		{
			// Uses ReferenceEquals because == is overloaded and would call this method again.
			if ( object.ReferenceEquals( proj1, null ) && object.ReferenceEquals( proj2, null ) )
			{
				return true;
			}
			if ( object.ReferenceEquals( proj1, null ) || object.ReferenceEquals( proj2, null ) )
			{
				return false;
			}
			if ( proj1.GetType() != proj2.GetType() )
			{
				return false;
			}
			if ( proj1.spheroid != proj2.spheroid )
			{
				return false;
			}
			if ( !proj1.IsSameBody( proj2 ) )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Subclasses override to compare their own parameters; the base checks only type and
		/// spheroid.
		/// </summary>
		public virtual bool IsSameBody(Projection proj)
		{
			return true;
		}

		public Spheroid Spheroid
		{
			get
			{
				return spheroid;
			}
			set
			{
				SetSpheroid(value);
			}
		}

		public virtual void SpheroidChange(Spheroid spheroid) { }

		/// <summary>
		/// Default route goes through geographic coordinates; subclasses may go direct.
		/// </summary>
		public virtual bool GridToECEF(Grid grid, ECEF ecef)
		{
			Geog geog = new Geog();
			if ( !GridToGeog( grid, geog ) )
			{
				return false;
			}
			GeogToECEF( geog, ecef );
			return true;
		}

		public virtual bool ECEFToGrid(ECEF ecef, Grid grid)
		{
			Geog geog = new Geog();
			ECEFToGeog(ecef, geog);
			return GeogToGrid(geog, grid);
		}

		public abstract bool IsValid { get; }
		public abstract bool GridToGeog(Grid grid, Geog geog);
		public abstract bool GeogToGrid(Geog geog, Grid grid);

		public void ECEFToGeog(ECEF ecef, Geog geog) { spheroid.ECEFToGeog(ecef, geog); }
		public void GeogToECEF(Geog geog, ECEF ecef) { spheroid.GeogToECEF(geog, ecef); }

		/// <summary>
		/// Calculates the local scale factor (Ratio of grid distance to reference
		/// distance at this grid position
		/// </summary>
		public virtual double GetScaleFactor(Grid grid)
		{
			return GetShiftScaleFactor( grid );
		}

		/// <summary>
		/// Calculates the local grid convergence (Angle from grid north to reference north
		/// at this grid position)
		/// </summary>
		public virtual Angle GetConvergence(Grid grid)
		{
			return GetShiftConvergence(grid);
		}

		/// <summary>
		/// Calculates the local scale factor (Ratio of grid distance to reference
		/// distance at this grid position using a 10m shift
		/// </summary>
		public double GetShiftScaleFactor(Grid grid)
		{
			// Steps 10 along azimuth zero from the point, projects back, and compares grid
			// distance with the 10 true distance; a ratio above 1 means the grid stretches.
			Geog off = new Geog();
			// The return value is not checked; a failed conversion leaves off at its defaults.
			GridToGeog( grid, off );
			Geog sum = new Geog();
			Geog.Delta delta = new Geog.Delta( Angle.Zero, 10 );
			Angle otherAzi = new Angle();
			Vincenty.Direct(spheroid, off, delta, sum, otherAzi);
			Grid gridSum = new Grid();
			GeogToGrid(sum, gridSum);
			Grid.Delta dgs = gridSum - grid;
			double scale = dgs.Distance2D / 10;
			return scale;
		}

		/// <summary>
		/// Calculates the local convergence (Angle from grid north to reference north
		/// at this grid position using a 10m shift
		/// </summary>
		public Angle GetShiftConvergence(Grid grid)
		{
			Geog off = new Geog();
			GridToGeog( grid, off );
			Geog sum = new Geog();
			Geog.Delta delta = new Geog.Delta( Angle.Zero, 10 );
			Angle otherAzi = new Angle();
			Vincenty.Direct(spheroid, off, delta, sum, otherAzi);
			Grid gridSum = new Grid();
			GeogToGrid(sum, gridSum);
			Grid.Delta dgs = gridSum - grid;
			// The grid bearing of true north gives the angle from grid north to true
			// north.
			Angle convergence = Angle.ArcTan( dgs.dEast, dgs.dNorth );
			return convergence;
		}

		/// <summary>
		/// Subclasses recompute derived state through SpheroidChange after each assignment.
		/// </summary>
		private void SetSpheroid(Spheroid _spheroid)
		{
			spheroid = _spheroid;
			SpheroidChange( spheroid );
		}
	}
}
