namespace Lorlerix.Device.Generic.UI
{
	/// <summary>
	/// The LD6 millimetre to pixel converter under the name the controls and add-ins use.
	/// </summary>
	public class MillimeterToPixelConverter : LD6MillimeterToPixelConverter
	{
	}
}
