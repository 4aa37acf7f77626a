using System;
using System.Drawing.Drawing2D;

namespace Lorlerix.Work
{
	/// <summary>
	/// Outline of a rectangle whose corners are quarter circles of the given radius.
	/// </summary>
	public static class RoundedRectangle
	{
		public static GraphicsPath Create( double x, double y, double width, double height, double radius )
		{
			float d = (float) Math.Min( 2.0 * radius, Math.Min( width, height ) );
			float l = (float) x, t = (float) y, r = (float) ( x + width ) - d, b = (float) ( y + height ) - d;
			GraphicsPath path = new GraphicsPath();
			path.AddArc( l, t, d, d, 180, 90 );
			path.AddArc( r, t, d, d, 270, 90 );
			path.AddArc( r, b, d, d, 0, 90 );
			path.AddArc( l, b, d, d, 90, 90 );
			path.CloseFigure();
			return path;
		}
	}
}
