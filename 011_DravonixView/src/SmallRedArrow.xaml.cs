/*
 * Code-behind for a small red arrow control whose constructor does nothing beyond loading its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
	public partial class SmallRedArrow : UserControl
	{
		public SmallRedArrow()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
