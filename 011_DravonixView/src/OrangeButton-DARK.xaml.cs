/*
 * Code-behind for an orange button control whose constructor does nothing beyond loading its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
	public partial class OrangeButton_DARK : UserControl
	{
		public OrangeButton_DARK()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
