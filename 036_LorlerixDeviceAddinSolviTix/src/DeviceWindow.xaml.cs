/*
 * Hosts the add-in window, where a frame shows one page at a time and a nav bar keeps a breadcrumb
 * trail. The constructor creates the Navigation and publishes it through the static Navigator,
 * which pages read while they are built. On load the Back button is wired and a root breadcrumb is
 * added. Each command handler adds its breadcrumb once and points the frame at a page, and Back
 * pops the trail and re-runs the command of the entry then on top, or closes the window at the
 * root.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlerix.Device.Generic.UI;

using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.AddInViews;

namespace Lorlerix.DeviceAddin.SolviTix
{
    public partial class DeviceWindow : StaticLD6LCDWindow
    {
        /// <summary>
        /// Each DeviceWindow construction overwrites this with that window's Navigation, and it
        /// stays null until the first window is built.
        /// </summary>
        public static Navigation Navigator { get; private set; }


        private HostObject host;
        public DeviceWindow(HostObject Host)
        {
            InitializeComponent();
            NavBar.Navigation = new Navigation();
            Navigator = NavBar.Navigation;
            host = Host;
        }

        public System.Windows.Controls.Page GetCurrentFrameContent()
        {
            // Throws InvalidCastException if the frame holds something other than a Page, and
            // returns null while the frame is empty.
            return (System.Windows.Controls.Page)frame.Content;
        }

        #region EventsSetup

        /// <summary>
        /// Aim of this method is to ensure that the button click events are wired up.
        /// Controls within templates don't seem to be reachable by the visual studio designer
        /// so must have all their events added in the code behind.
        /// </summary>
        public void EnableNavigationEvents()
        {
            if (NavBar != null)
            {
                // If no element named Back is found, nothing is attached and Back stays unwired.
                Button backButton = (Button)NavBar.FindName("Back");
                if (backButton != null)
                {
                    //Ensure double registration doesn't occur.
                    backButton.Click -= new RoutedEventHandler(back_Click);
                    backButton.Click += new RoutedEventHandler(back_Click);
                }
            }
        }
      
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EnableNavigationEvents();
            NavBar.Navigation.AddToBreadCrumb(new NavPage("HF - HF/MF", EventRouting.SolviTix, AddInUI.Instance.Slot));
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            // Example: with the root and Status on the trail, Back removes Status and executes the
            // root entry's command, and with only the root left the window closes instead.
            if (NavBar.Navigation.Count > 1)
            {
                NavBar.Navigation.PopCurrentCommand();
                NavPage page = NavBar.Navigation.GetCurrent();
                page.Command.Execute(null, this);   
            }
            else
            {
                 Window.GetWindow(this).Close();
            }     
        }
        private void SolviTix_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike the other handlers, this adds no breadcrumb, because the root entry is added
            // once in Window_Loaded.
            frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
        }
        private void Status_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Contains check stops repeated commands from stacking duplicate entries, while
            // the frame is still reloaded every time.
            if (!NavBar.Navigation.Contains("Status"))
            {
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
        private void AccessCodes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!NavBar.Navigation.Contains("AccessCodes"))
            {
                NavBar.Navigation.AddToBreadCrumb("AccessCodes", EventRouting.Config, 4);
            }
            frame.Source = new Uri("ConfigPages/AccessCodes.xaml", UriKind.Relative);
        }
        private void Hints_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!NavBar.Navigation.Contains("Hints"))
            {
                NavBar.Navigation.AddToBreadCrumb("Hints", EventRouting.Hints, 3);
            }
            frame.Source = new Uri("HintsPage.xaml", UriKind.Relative);
        }

      
        #endregion

        public override void loadTheme()
        {
            // Theme changes are reported to the host object passed to the constructor.
            host.ReportThemeChange();
        }
    }
}
