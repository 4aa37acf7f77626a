/*
 * Hosts a frame that shows one device page at a time and keeps a breadcrumb trail of visited pages
 * in a Navigation object. Each _Executed handler adds its page's name and routing command to the
 * breadcrumb if that name is absent, then points frame.Source at the matching XAML page. The Back
 * button is wired in EnableNavigationEvents during Window_Loaded. Back pops the current breadcrumb
 * and re-executes the command of the entry below it, so going back runs through the same handlers
 * as going forward. When only the root breadcrumb remains, Back closes the window.
 */
using System;
using Lorlerix.API.Tools;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    public partial class DeviceWindow : StaticLD6LCDWindow
    {
        //The LD6 Shell Navigation object
        public Navigation nav;

        //the generic mfid plugin host object
        private HostObject host;

        //the specific mfid plugin host object: VeltaVel
        private VeltaVel oem6;

        //constructor
        public DeviceWindow(HostObject Host)
        {
            this.InitializeComponent();

            // Each window creates its own Navigation and hands the same instance to the nav bar
            // and to the static Navigator. So nav, NavBar.Navigation and Navigator all refer to
            // one breadcrumb list until another DeviceWindow is constructed and replaces
            // Navigator.
            nav = new Navigation();
            NavBar.Navigation = nav;
            Navigator = NavBar.Navigation;
            host = Host;

            oem6 = VeltaVel.Instance;
        }

        public void EnableNavigationEvents()
        {
            if (NavBar != null)
            {
                Button btn = (Button)NavBar.FindName("Back");
                if (btn != null)
                {
                    // Detaching before attaching keeps exactly one back_Click subscription even
                    // when this method runs more than once, so one press never pops two
                    // breadcrumbs.
                    btn.Click -= new System.Windows.RoutedEventHandler(back_Click);
                    btn.Click += new System.Windows.RoutedEventHandler(back_Click);
                }
            }
        }

        /// <summary>
        /// Static, so it holds the navigation of the most recently constructed window.
        /// </summary>
        public static Navigation Navigator { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            EnableNavigationEvents();

            // Seeds the breadcrumb with the root entry, whose command is EventRouting.VeltaVel;
            // back_Click treats this single entry as the bottom and closes the window instead of
            // popping it.
            nav.AddToBreadCrumb(new NavPage("GNSS - OEM6", EventRouting.VeltaVel, AddInUI.Instance.Slot));            
        }

        public override void loadTheme()
        {
            // Theme changes are passed on to the host object rather than handled in this window.
            host.ReportThemeChange();
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            // With breadcrumbs [root, Config], Count is 2: Config is popped and the root's command
            // runs again, which leads back to MainPage. With only the root left, the window
            // closes.
            if (nav.Count > 1)
            {
                NavBar.Navigation.PopCurrentCommand();

                NavPage navPage = NavBar.Navigation.GetCurrent();
                // Executing the stored command re-enters the matching _Executed handler, which
                // sets frame.Source; the Contains check there stops that page from being pushed a
                // second time.
                navPage.Command.Execute(null, this);
            }
            else
            {
                Window w = Window.GetWindow(this);
                w.Close();
            }
        }

        private void VeltaVel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // No breadcrumb is added here because Window_Loaded already put the root entry in
            // place.
            frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
        }

        private void Status_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Contains check keeps repeated execution, including re-execution from back_Click,
            // from stacking duplicate breadcrumbs with the same name.
            if (!nav.Contains("Status"))
            {
                nav.AddToBreadCrumb("Status", EventRouting.Status, 1);
            }
            frame.Source = new Uri("StatusPage.xaml", UriKind.Relative);
        }

        private void Config_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Config"))
            {
                nav.AddToBreadCrumb("Config", EventRouting.Config, 2);
            }
            frame.Source = new Uri("ConfigPage.xaml", UriKind.Relative);
        }

        private void Hints_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Hints"))
            {
                nav.AddToBreadCrumb("Hints", EventRouting.Hints, 3);
            }
            frame.Source = new Uri("HintsPage.xaml", UriKind.Relative);
        }

        private void Info1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info1"))
            {
                // All Info and Read pages pass the same third argument, 666, while Status, Config
                // and Hints pass 1, 2 and 3.
                nav.AddToBreadCrumb("Info1", EventRouting.Info1, 666);
            }
            frame.Source = new Uri("Info1Page.xaml", UriKind.Relative);
        }

        private void Info2_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info2"))
            {
                nav.AddToBreadCrumb("Info2", EventRouting.Info2, 666);
            }
            frame.Source = new Uri("Info2Page.xaml", UriKind.Relative);
        }

        private void Info3_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info3"))
            {
                nav.AddToBreadCrumb("Info3", EventRouting.Info3, 666);
            }
            frame.Source = new Uri("Info3Page.xaml", UriKind.Relative);
        }

        private void Info4_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info4"))
            {
                nav.AddToBreadCrumb("Info4", EventRouting.Info4, 666);
            }
            frame.Source = new Uri("Info4Page.xaml", UriKind.Relative);
        }

        private void Info5_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info5"))
            {
                nav.AddToBreadCrumb("Info5", EventRouting.Info5, 666);
            }
            frame.Source = new Uri("Info5Page.xaml", UriKind.Relative);
        }

        private void Info6_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info6"))
            {
                nav.AddToBreadCrumb("Info6", EventRouting.Info6, 666);
            }
            frame.Source = new Uri("Info6Page.xaml", UriKind.Relative);
        }

        void ReadElevMask_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadElevMask"))
            {
                nav.AddToBreadCrumb("ReadElevMask", EventRouting.ReadElevMask, 666);
            }
            frame.Source = new Uri("ReadElevMaskPage.xaml", UriKind.Relative);
        }

        void ReadRxConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadRxConfiguration"))
            {
                nav.AddToBreadCrumb("ReadRxConfiguration", EventRouting.ReadRxConfiguration, 666);
            }
            frame.Source = new Uri("ReadRxConfigurationPage.xaml", UriKind.Relative);
        }

    }
}
