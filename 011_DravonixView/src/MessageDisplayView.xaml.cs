/*
 * Code-behind for a message display control whose constructor does nothing beyond loading its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
	public partial class MessageDisplayView : UserControl
	{
		public MessageDisplayView()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
