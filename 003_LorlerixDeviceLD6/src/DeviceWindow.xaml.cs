/*
 * Hosts the LD6 settings pages in a frame and drives them through a breadcrumb. On load the window
 * hooks the nav bar's Back button and pushes the root "LD6 Settings" entry. Routed command
 * handlers then swap the frame's page and add breadcrumb entries, and Back pops an entry and
 * re-runs the command of the entry beneath it. The static Navigator is reassigned by every new
 * window, so it refers to the most recently constructed one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
//
using Lorlerix.API;
using Lorlerix.API.Logging;
//
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.AddInViews;
//

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Interaction logic for DeviceWindow.xaml
    /// </summary>
    public partial class DeviceWindow 
    {
        public Navigation nav;
        private HostObject host;
        public DeviceWindow(HostObject _Host)
        {
            InitializeComponent();

            nav = new Navigation();
            NavBar.Navigation = nav;
            Navigator = NavBar.Navigation;

            this.Host = _Host;
        }

        public HostObject Host
        {
            get { return this.host; }
            set { this.host = value; }
        }

        public static Navigation Navigator { get; private set; }

        public void EnableNavigationEvents()
        {
            // If nav bar isn't set up, no point doing anything.
            if (NavBar != null)
            {
                Button backButton = (Button)NavBar.FindName("Back");
                if (backButton != null)
                {
                    // Removing before adding keeps exactly one handler attached, even if this
                    // method is called more than once.
                    backButton.Click -= new RoutedEventHandler(back_Click);
                    backButton.Click += new RoutedEventHandler(back_Click);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.EnableNavigationEvents();

            // This root entry is the one that back_Click refuses to pop; pressing Back while it is
            // the only entry closes the window instead.
            nav.AddToBreadCrumb(new NavPage("LD6 Settings", EventRouting.LD6Settings, (byte)0));
        }

        /// <summary>
        /// With breadcrumb [LD6 Settings, Status], Back pops Status and then executes the
        /// LD6Settings command, which loads MainPage.xaml again. Re-executing the command is what
        /// moves the frame back, since popping alone changes only the breadcrumb.
        /// </summary>
        private void back_Click(object sender, RoutedEventArgs e)
        {
            //Back button can't go beyond one item on the breadcrumb
            if (nav.Count > 1)
            {
                this.NavBar.Navigation.PopCurrentCommand();
                NavPage page = this.NavBar.Navigation.GetCurrent();
                page.Command.Execute(null, this);
            }
            else
            {
                Window win = Window.GetWindow(this);
                win.Close();
            }
        }


        private void LD6Settings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
        }

        private void Theme_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void Language_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void RoutingConfig_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Start the wizard dialog
                RoutingWizardDialog w = new RoutingWizardDialog();
                if (w.ShowDialog() == true)
                { }
            }
            catch (Exception ex)
            {
                // Exceptions from the wizard are written to the shared event log rather than
                // propagated out of the command handler.
                EventReport msg = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(msg);
            }
        }

        private void RoutingStatus_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The guard stops repeated Status commands from stacking duplicate breadcrumb entries,
            // which Back would otherwise have to pop one at a time.
            if (!nav.Contains("Status"))
                nav.AddToBreadCrumb("Status", EventRouting.RoutingStatus, (byte)1);
            frame.Source = new Uri("StatusPage.xaml", UriKind.Relative);
        }

        public override void loadTheme()
        {
            // Uses the host passed to the constructor, or a replacement set through Host.
            host.ReportThemeChange();
        }
    }
}
