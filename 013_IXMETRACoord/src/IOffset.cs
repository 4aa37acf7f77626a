/*
 * Read-only contract for a right/forward/up offset: components, dot products, lengths, azimuth,
 * elevation and the negated offset.
 */
namespace IXMETRA.Coord
{
	public interface IOffset
	{
		#region Properties

		double		Right		{ get; }
		double		Forward		{ get; }
		double		Up			{ get; }

		#endregion Properties


		#region Functions

		double		Dot( IOffset o);
		double		Dot2D( IOffset o);
		
		double		Magnitude();
		double		Distance();
		double		Distance2D();

		Angle		CalcAzimuth();
		Angle		CalcElevation();

		IOffset		Reciprocal	{ get; }

		#endregion Functions
	}
}
