/*
 * Shows a hints window with a navigation bar whose back button closes it. The constructor attaches
 * a new Navigation to the bar. On load, the back click is wired and two breadcrumb entries are
 * added, the settings root first and the hints page second.
 */
namespace Lorlerix.Device.LD6
{
    using System.Windows;
    using System.Windows.Controls;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.LD6.Infrastructure;

    /// <summary>
    /// Interaction logic for HintsPage.xaml
    /// </summary>
	public partial class HintsPage : StaticLD6LCDWindow
	{
		private Navigation nav;

        public HintsPage()
        {
            this.InitializeComponent();

            this.nav = new Navigation();
            this.NavBar.Navigation = this.nav;
        }

        public void EnableNavigationEvents()
        {
            if (NavBar != null)
            {
                // The back button is found by name; if the bar has no such element, no handler is
                // attached.
                Button back = (Button)NavBar.FindName("Back");

                if (back != null)
                {
                    back.Click += back_Click;
                }
            }
        }

        private void HintsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            EnableNavigationEvents();
           
		    this.nav.AddToBreadCrumb(new NavPage("LD6 Settings", EventRouting.LD6Settings, 0));
            this.nav.AddToBreadCrumb(new NavPage("Hints", EventRouting.Hints, 3));

		  
        }

		private void back_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).Close();
			return;
		}
	}
}
