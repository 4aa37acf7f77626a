using System.Windows.Controls;

namespace Lorlerix.Device.PacificADL
{
	/// <summary>
	/// Interaction logic for HintsPage.xaml
	/// </summary>
	public partial class HintsPage : Page
	{
		public HintsPage()
		{
			InitializeComponent();

			// The method is currently empty, so the page shows no hints.
			AddPages();
		}

		private void AddPages()
		{
		}
	}
}
