/*
 * Declares two enums whose member values equal the numbers in their names.
 */
namespace Dravonix.Model
{
	public enum BubblePlotInterval
	{ 
		s1 = 1, s5 = 5, s10 = 10, s15 = 15, s20 = 20, s25 = 25, s30 = 30 
	};

	public enum BubblePlotRange
	{
		Zero = 0, n5 = 5, n10 = 10, n15 = 15
	};
}
