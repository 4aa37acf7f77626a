/*
 * Delegate type for callbacks that receive a Grid.
 */
namespace IXMETRA.Coord
{
	public delegate void GridHandler(Grid grid);
}
