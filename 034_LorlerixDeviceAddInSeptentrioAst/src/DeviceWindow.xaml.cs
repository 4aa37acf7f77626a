/*
 * Hosts the AsteRx2 add-in's pages inside a single frame and keeps a breadcrumb stack of how the
 * user reached them. The constructor gives one Navigation object to both the navigation bar and
 * the static Navigator, which pages read to reach that same stack. Each command handler adds its
 * page's breadcrumb once and then points the frame at that page's XAML. The Back button pops the
 * stack and runs the command now on top again, or closes the window when the stack holds one entry
 * or fewer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    public partial class DeviceWindow : StaticLD6LCDWindow
    {
        #region Constructor and Private Member Variables + Properties

        /// <summary>
        /// The constructor assigns this same object to NavBar.Navigation and Navigator, so nav,
        /// NavBar.Navigation and Navigator all refer to one stack.
        /// </summary>
        public Navigation nav;

        private Lorlerix.Device.AddInViews.HostObject host;
        private SeptentrioAsteRx2 asterx;

        public DeviceWindow(Lorlerix.Device.AddInViews.HostObject Host)
            : base()
        {
            InitializeComponent();
            nav = new Navigation();
            NavBar.Navigation = nav;
            // Navigator is static, so constructing a second DeviceWindow replaces what every page
            // sees through DeviceWindow.Navigator.
            Navigator = NavBar.Navigation;
            host = Host;
            asterx = SeptentrioAsteRx2.Instance;

        }

        public void EnableNavigationEvents()
        {
            if (NavBar != null)
            {
                var back = (Button)NavBar.FindName("Back");
                if (back != null)
                {
                    // Removing the handler before adding it keeps exactly one subscription when
                    // EnableNavigationEvents is called more than once; removing a handler that is
                    // not attached does nothing.
                    back.Click -= back_Click;
                    back.Click += back_Click;
                }
            }
        }

        public static Navigation Navigator { get; private set; }

        #endregion
        #region Window Event Handlers

        /// <summary>
        /// Fires when the window is loaded.
        /// </summary>
        /// <param name="sender">Inbuilt framework parameter.</param>
        /// <param name="e">Inbuilt framework parameter.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EnableNavigationEvents();
            // Seeds the root breadcrumb entry; while only this entry is present, back_Click closes
            // the window instead of navigating.
            nav.AddToBreadCrumb(new NavPage("GNSS - AsteRx2", EventRouting.SeptentrioAsteRx2, AddInUI.Instance.Slot));
        }

        /// <summary>
        /// Called when a different theme has been loaded
        /// </summary>
        public override void loadTheme()
        {
            // Theme changes are passed on to the host rather than handled by this window.
            host.ReportThemeChange();
        }

        #endregion

        #region Command Handlers

        private void back_Click(object sender, RoutedEventArgs e)
        {
            // Example: if the stack holds the root entry and Status, Count is 2, so Status is
            // popped and the root entry's command runs again with this window as its target.
            if (nav.Count > 1)
            {
                // Pop the user control's top command and execute the top command 
                // which will be the user control which should be loaded next
                NavBar.Navigation.PopCurrentCommand();
                NavPage topCommand = NavBar.Navigation.GetCurrent();
                topCommand.Command.Execute(null, this);
            }
            else
            {
                Window.GetWindow(this).Close();
            }
        }

        private void SeptentrioAsteRx_Executed(object sender, ExecutedRoutedEventArgs e)
            {
                frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
            }

        private void Status_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            // The Contains check stops a second Status entry from being added when this command
            // runs again, for instance when Back re-executes it after popping a later page.
            if (!nav.Contains("Status"))
                nav.AddToBreadCrumb("Status", EventRouting.Status, 1);

            frame.Source = new Uri("StatusPage.xaml", UriKind.Relative);
        }

        private void Config_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (!nav.Contains("Config"))
                nav.AddToBreadCrumb("Config", EventRouting.Config, 2);

            frame.Source = new Uri("ConfigPage.xaml", UriKind.Relative);
        }


        private void Hints_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (!nav.Contains("Hints"))
                nav.AddToBreadCrumb("Hints", EventRouting.Hints, 3);

            frame.Source = new Uri("HintsPage.xaml", UriKind.Relative);
        }


        private void Info1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info1"))
                nav.AddToBreadCrumb("Info1", EventRouting.Info1, 666);

            frame.Source = new Uri("Info1Page.xaml", UriKind.Relative);
        }

        private void Info2_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (!nav.Contains("Info2"))
                nav.AddToBreadCrumb("Info2", EventRouting.Info2, 666);

            frame.Source = new Uri("Info2Page.xaml", UriKind.Relative);
        }

        private void Info5_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (!nav.Contains("Info5"))
                nav.AddToBreadCrumb("Info5", EventRouting.Info5, 666);

            frame.Source = new Uri("Info5Page.xaml", UriKind.Relative);
        }


        private void ReadElevMask_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadElevMask"))
                nav.AddToBreadCrumb("ReadElevMask", EventRouting.ReadElevMask, 666);

            frame.Source = new Uri("ReadElevMaskPage.xaml", UriKind.Relative);
        }

        private void ReadRxConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadRxConfiguration"))
                nav.AddToBreadCrumb("ReadRxConfiguration", EventRouting.ReadRxConfiguration, 666);

            frame.Source = new Uri("ReadRxConfigurationPage.xaml", UriKind.Relative);
        }
        #endregion
    }
}
