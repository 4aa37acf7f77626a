using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using System.Windows.Input;

namespace Lorlerix.DeviceAddin.HemisphereSBX4
{
    /// <summary>
    /// Interaction logic for DeviceWindow.xaml
    /// </summary>
    public partial class DeviceWindow : StaticLD6LCDWindow
    {
        private Lorlerix.Device.AddInViews.HostObject host;
        private AddInUI addin;

        public DeviceWindow(Lorlerix.Device.AddInViews.HostObject Host, AddInUI addin)
        {
            InitializeComponent();
            // Navigator exposes the same Navigation instance that NavBar uses, so pages read its
            // CurrentIndex.
            NavBar.Navigation = new Lorlerix.LD6.Infrastructure.Navigation();
            this.Navigator = NavBar.Navigation;
            host = Host;
            this.addin = addin;
        }

        public Lorlerix.Device.AddInViews.HostObject Host
        { get { return host; } }

        public AddInUI AddIn
        { get { return addin; } }

        /// <summary>
        /// Convenience method to find the current DeviceWindow object from within user code because some things are
        /// at our top level and not accessible in the Main page.
        /// <param name="source">The source of the event, i.e. the sub control doing the access</param>
        /// <returns>DeviceWindow: Top level window for the plug</returns>
        /// </summary>
        public static DeviceWindow Find(DependencyObject source)
        { return (DeviceWindow)Window.GetWindow(source); }

        public Lorlerix.LD6.Infrastructure.Navigation Navigator
        {
            get;
            private set;
        }

        /// <summary>
        /// Enable the Nav Bar back button. The back button must be deliberately enabled.
        /// </summary>
        public void EnableNavigationEvents()
        {
            if (this.NavBar != null)
            {
                /* check that the events are not populated before re-enabling */
                Button b = (Button)this.NavBar.FindName("Back");
                if (b != null)
                {
                    // Removing before adding keeps exactly one back_Click handler, so calling this
                    // again never makes one click pop two pages.
                    b.Click -= new System.Windows.RoutedEventHandler(back_Click);
                    b.Click += new System.Windows.RoutedEventHandler(back_Click);
                }

            }
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            EnableNavigationEvents();
            // The root crumb goes in on Loaded, so Navigation is never empty once the window is
            // shown; back_Click relies on a count of one meaning only the root is left.
            NavBar.Navigation.AddToBreadCrumb(new NavPage("MF - SBX-4", EventRouting.HemisphereSBX4, addin.Slot));
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            // Above the root crumb, back drops the current crumb and re-runs the command of the
            // one beneath, which re-navigates the frame. At the root, back closes the window.
            if (NavBar.Navigation.Count > 1)
            {
                NavBar.Navigation.PopCurrentCommand();
                NavPage cur = NavBar.Navigation.GetCurrent();
                cur.Command.Execute(null, this);
            }
            else
            {
                Window.GetWindow(this).Close();
            }
        }

        private void HemisphereSBX4_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
        }

        private void Status_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Re-running a command from back_Click must not push its crumb again, so each crumb is
            // added only if it is not already on the trail.
            if (!NavBar.Navigation.Contains("Status"))
            {
                // The last argument differs per page (Status 1, Config 2, Hints 3), while the root
                // crumb takes addin.Slot.
                NavBar.Navigation.AddToBreadCrumb("Status", EventRouting.Status, 1);
            }
            frame.Source = new Uri("StatusPage.xaml", UriKind.Relative);
        }

        private void Config_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!NavBar.Navigation.Contains("Config"))
            {
                NavBar.Navigation.AddToBreadCrumb("Config", EventRouting.Config, 2);
            }
            frame.Source = new Uri("ConfigPage.xaml", UriKind.Relative);
        }

        private void Hints_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!NavBar.Navigation.Contains("Hints"))
            {
                NavBar.Navigation.AddToBreadCrumb("Hints", EventRouting.Hints, 3);
            }
            frame.Source = new Uri("HintsPage.xaml", UriKind.Relative);
        }

        public override void loadTheme()
        {
            // Theme changes are handed to the host, not applied in this window.
            this.host.ReportThemeChange();
        }
    }
}
