/*
 * Builds the view from its XAML markup, then registers textBoxIdent with a TextTracker whose
 * MSBeforeChange is 100.
 */
using System.Windows;
using System.Windows.Controls;
using IXMETRA;

namespace Dravonix.View
{
	public partial class DARKConfigIMULD6View : UserControl
	{
		private TextTracker textTracker;

		public DARKConfigIMULD6View()
		{
			// Runs first because it assigns textBoxIdent, which AddBox reads below.
			InitializeComponent();
			textTracker = new TextTracker();
			textTracker.MSBeforeChange = 100;
			textTracker.AddBox(textBoxIdent);
		}
	}
}
