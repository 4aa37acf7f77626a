/*
 * Shows the hints page; AddPages adds nothing, so the page shows only its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.Device.Topcon112T
{
	public partial class HintsPage : Page
	{
		public HintsPage()
		{
			this.InitializeComponent();
			AddPages();
		}

		private void AddPages()
		{
		}
	}
}
