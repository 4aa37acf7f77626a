/*
 * Declares three direction states, with None as the default zero value.
 */
namespace Dravonix.Model
{
	public enum SVDirection
	{
		None, Rising, Falling
	}
}
