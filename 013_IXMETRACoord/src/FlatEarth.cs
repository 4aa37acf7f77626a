/*
 * Maps points between a local east-north-up tangent frame and earth-centred (ECEF) or geodetic
 * coordinates. Setting an origin stores it both as geodetic and as ECEF coordinates, and rebuilds
 * three orthonormal unit vectors from its latitude and longitude. Grid-to-ECEF adds the grid
 * components times those vectors to the origin; the reverse projects the difference from the
 * origin onto each vector. Geodetic conversions pass through ECEF using the base class spheroid.
 * False easting and northing shift only the horizontal grid values.
 */
using IXMETRA.LinearAlgebra;

namespace IXMETRA.Coord
{
	public class FlatEarth: Projection
	{
		#region Fields

		public double			FalseEasting;
		public double			FalseNorthing;

		/// <summary>
		/// Set by SetOrigin and cleared by Reset; the conversion methods do not read it, only
		/// SpheroidChange and IsValid do.
		/// </summary>
		private bool			isValid;
		private Geog			geog;
		/// <summary>
		/// ECEF form of the origin; geog and origin describe the same point and are kept in step by
		/// SetOrigin and SpheroidChange.
		/// </summary>
		private ECEF			origin;
		/// <summary>
		/// Unit vectors of the local frame in ECEF axes, rebuilt by CalcDirections from the
		/// origin's latitude and longitude.
		/// </summary>
		private ECEF.Delta		east, north, up;
		private Matrix			transform;

		#endregion Fields


		#region Ctor/Dtor
		public FlatEarth()
		{
			Init();
			isValid = false;
			FalseEasting = FalseNorthing = 0;
		}
		public FlatEarth(Geog geog)
		{
			Init();
			// The spheroid is assigned before the origin so the origin's ECEF position is computed
			// on it; isValid is still false here, so the spheroid change does nothing yet.
			Spheroid = Spheroid.WGS84;
			Origin = geog;
		}
		public FlatEarth(Geog geog, Spheroid spheroid)
		{
			Init();
			Spheroid = spheroid;
			Origin = geog;
		}
		public FlatEarth(FlatEarth proj)
		{
			Init();
			// Set while isValid is still false, so SpheroidChange returns early instead of using
			// the empty origin; the transform is not copied but rebuilt from the cloned geog by
			// CalcDirections.
			Spheroid = proj.Spheroid;
			isValid = proj.isValid;
			geog = proj.geog.Clone();
			origin = proj.origin.Clone();
			east = proj.east.Clone();
			north = proj.north.Clone();
			up = proj.up.Clone();
			FalseEasting = proj.FalseEasting;
			FalseNorthing = proj.FalseNorthing;
			CalcDirections();
		}
		#endregion Ctor/Dtor

		public void Reset()
		{
			isValid = false;
		}
		public override bool IsValid
		{
			get { return isValid; }
		}

		/// <summary>
		/// Keeps the geodetic origin fixed and recomputes its ECEF position on the new spheroid, so
		/// grid values of a given ECEF point change.
		/// </summary>
		public override void SpheroidChange(Spheroid spheroid)
		{
			if ( !isValid )
			{
				return;
			}
			GeogToECEF( geog, origin );
			CalcDirections();
		}

		#region Map/Geog Functions
		public override bool GridToGeog(Grid grid, Geog geog)
		{
			// Removes the false offsets, then walks from the origin along east, north and up; e.g.
			// east 100, north 0, height 0 gives the point 100 along the tangent east direction,
			// which lies slightly above the spheroid.
			double east = grid.east - FalseEasting;
			double north = grid.north - FalseNorthing;
			ECEF ecef = origin + east * this.east + north * this.north + grid.height * up;
			ECEFToGeog(ecef, geog);
			return true;
		}

		public override bool GeogToGrid(Geog geog, Grid grid)
		{
			ECEF ecef = new ECEF();
			GeogToECEF(geog, ecef);
			// The three vectors are orthonormal, so dotting the difference with each recovers the
			// components GridToGeog added; the two are inverses apart from the geodetic round
			// trip.
			ECEF.Delta delta = ecef - origin;
			grid.east = delta.Dot(east) + FalseEasting;
			grid.north = delta.Dot(north) + FalseNorthing;
			grid.height = delta.Dot(up);
			return true;
		}
		#endregion

		#region Map/ECEF Functions
		public override bool GridToECEF(Grid grid, ECEF ecef)
		{
			double east = grid.east - FalseEasting;
			double north = grid.north - FalseNorthing;
			ECEF ecef2 = origin + east * this.east + north * this.north + grid.height * up;
			// Writes into the caller's object, which serves as the output.
			ecef.Set( ecef2.X, ecef2.Y, ecef2.Z );
			return true;
		}

		public override bool ECEFToGrid(ECEF ecef, Grid grid)
		{
			ECEF.Delta delta = ecef - origin;
			grid.east = delta.Dot(east) + FalseEasting;
			grid.north = delta.Dot(north) + FalseNorthing;
			grid.height = delta.Dot(up);
			return true;
		}
		#endregion

		#region Misc
		public override Projection Clone()
		{
			return new FlatEarth(this);
		}

		public void SetOrigin(Geog geogWhere)
		{
			isValid = true;
			// Cloned so later changes to the caller's Geog do not move the origin.
			geog = geogWhere.Clone();
			GeogToECEF(geog, origin);
			CalcDirections();
		}

		public void SetOrigin(ECEF ecefWhere)
		{
			isValid = true;
			origin = ecefWhere.Clone();
			// Replaces origin with a copy and derives geog, including its height, from it.
			ECEFToGeog(origin, geog);
			CalcDirections();
		}

		public void SetParameters(Latitude lat, Longitude lon,
									double _falseEasting,
									double _falseNorthing)
		{
			// Puts the origin on the spheroid surface at height 0.
			SetOrigin(new Geog(lat, lon, 0));
			FalseEasting = _falseEasting;
			FalseNorthing = _falseNorthing;
		}

		#region Properties
		public Geog Origin
		{
			get
			{
				return geog;
			}
			set
			{
				SetOrigin(value);
			}
		}

		public Grid GridOrigin
		{
			get
			{
				return new Grid(0, 0, 0);
			}
		}

		public ECEF ECEFOrigin
		{
			get
			{
				return origin;
			}
		}

		public Latitude OriginLatitude
		{
			get
			{
				return geog.Latitude;
			}
		}

		public Longitude OriginLongitude
		{
			get
			{
				return geog.Longitude;
			}
		}

		public double OriginHeight
		{
			get
			{
				return geog.Height;
			}
		}
		#endregion Properties
		#endregion Misc

		#region Local Functions
		private void Init()
		{
			origin = new ECEF();
			geog = new Geog();
			east = new ECEF.Delta();
			north = new ECEF.Delta();
			up = new ECEF.Delta();
			// 3×3 matrix, filled by CalcDirections.
			SquareMatrix smat = new SquareMatrix(3);
			transform = new Matrix(smat);
		}

		private void CalcDirections()
		{
			Angle lat = geog.Phi;
			Angle lon = geog.Lambda;
			double sinLat = lat.Sin;
			double cosLat = lat.Cos;
			double sinLon = lon.Sin;
			double cosLon = lon.Cos;
			// At latitude 0, longitude 0 this gives east (0,1,0), north (0,0,1) and up (1,0,0); up
			// is the normal direction for latitude Phi.
			east.dX = -sinLon;
			east.dY = cosLon;
			east.dZ = 0;

			north.dX = -cosLon * sinLat;
			north.dY = -sinLon * sinLat;
			north.dZ = cosLat;

			up.dX = cosLat * cosLon;
			up.dY = cosLat * sinLon;
			up.dZ = sinLat;

			// First index 0, 1 and 2 hold east, north and up, so multiplying an ECEF difference by
			// this matrix gives the same local components as ECEFToGrid's dot products, without
			// false offsets.
			transform.SetValue(0, 0, east.dX);
			transform.SetValue(0, 1, east.dY);
			transform.SetValue(0, 2, east.dZ);

			transform.SetValue(1, 0, north.dX);
			transform.SetValue(1, 1, north.dY);
			transform.SetValue(1, 2, north.dZ);

			transform.SetValue(2, 0, up.dX);
			transform.SetValue(2, 1, up.dY);
			transform.SetValue(2, 2, up.dZ);
		}

		#endregion

		/// <summary>
		/// Returns the internal matrix, which CalcDirections overwrites in place on each origin
		/// change.
		/// </summary>
		public Matrix Transform
		{
			get { return transform; }
		}

		/// <summary>
		/// Like ECEFToGrid, but returns the raw local offset without false easting or northing.
		/// </summary>
		public Grid.Delta CalculateTo(ECEF sv)
		{
			ECEF.Delta toLocal = sv - origin;
			return new Grid.Delta(toLocal.Dot(east),
							toLocal.Dot(north),
							toLocal.Dot(up));
		}

		/// <summary>
		/// Returns the internal vector itself, which CalcDirections overwrites on each origin
		/// change.
		/// </summary>
		public ECEF.Delta EastDirection
		{
			get
			{
				return east;
			}
		}
	}
}
