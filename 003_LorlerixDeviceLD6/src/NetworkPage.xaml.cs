namespace Lorlerix.Device.LD6
{
    using System.Windows;
    using System.Windows.Controls;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.LD6.Infrastructure;

    /// <summary>
    /// Interaction logic for NetworkPage.xaml
    /// </summary>
    public partial class NetworkPage : StaticLD6LCDWindow
    {
		private Navigation nav;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkPage"/> class.
        /// </summary>
        public NetworkPage()
        {
            this.InitializeComponent();

            this.nav = new Navigation();
            // The navigation object is attached to the nav bar before the window loads, so the
            // breadcrumb entries added on Loaded have somewhere to show.
            this.NavBar.Navigation = this.nav;
        }

        public void EnableNavigationEvents()
        {
            if (NavBar != null)
            {
                // Back is found by name inside the nav bar; if it is not found, the page can only
                // be closed some other way.
                Button back = (Button)NavBar.FindName("Back");

                if (back != null)
                {
                    back.Click += back_Click;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the Status control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            NetworkStatusPage networkStatus = new NetworkStatusPage();

            // Shown modally, so the network page cannot be used until the status page is closed,
            // and the status page's polling timer runs only while it is open.
            networkStatus.ShowDialog();
        }

        /// <summary>
        /// Handles the Click event of the Config control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void Config_Click(object sender, RoutedEventArgs e)
        {
            NetworkConfigWizardDialog page = new NetworkConfigWizardDialog();

            // Index example: with CurrentIndex "0" the wizard shows "0.16".
            page.PageIndex = DeviceWindow.Navigator.CurrentIndex + "." + 16.ToString();

            // Launches the dialog

            page.ShowDialog();
        }

        /// <summary>
        /// Handles the Click event of the back control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void back_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void NetworkWindow_Loaded(object sender, RoutedEventArgs e)
        {
            EnableNavigationEvents();

            this.nav.AddToBreadCrumb(new NavPage("LD6 Settings", EventRouting.LD6Settings, 0));
            // The second entry's 16 matches the index suffix used for the config wizard.
            this.nav.AddToBreadCrumb(new NavPage("Network", EventRouting.Network, 16));
        }
    }
}
