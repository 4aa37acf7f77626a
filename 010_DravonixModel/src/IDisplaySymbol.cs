using System.Windows;

namespace Dravonix.Model
{
	/// <summary>
	/// Contract for a symbol placed on the display.
	/// </summary>
	public interface IDisplaySymbol
	{
		/// <summary>
		/// Name of Symbol
		/// </summary>
		string Label { get; set; }
		
		/// <summary>
		/// Horizontal position on the display.
		/// </summary>
		double X { get; set; }

		double Y { get; set; }
		
		/// <summary>
		/// Controls whether the symbol is shown at all.
		/// </summary>
		Visibility Visibility { get; set; }

		/// <summary>
		/// Z-Order of Symbol
		/// </summary>
		int ZOrder { get; set; }

		/// <summary>
		/// Transparency of Symbol between: 0=Invisible and 1=Visible
		/// </summary>
		double Opacity { get; set; }


	}
}
