using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// The LBR1 window: a navigation bar and a frame showing the page of the command last run.
    /// </summary>
    public partial class DeviceWindow : StaticLD6LCDWindow
    {
        public Navigation nav;

        private Lorlerix.Device.AddInViews.HostObject host;

        public DeviceWindow(Lorlerix.Device.AddInViews.HostObject Host)
            : base()
        {
            InitializeComponent();
            nav = new Navigation();
            NavBar.Navigation = nav;
            // Pages reach the navigation of the window constructed most recently.
            Navigator = NavBar.Navigation;
            host = Host;
        }

        public static Navigation Navigator { get; private set; }

        public void EnableNavigationEvents()
        {
            if (NavBar != null)
            {
                var back = (Button)NavBar.FindName("Back");
                if (back != null)
                {
                    back.Click -= back_Click;
                    back.Click += back_Click;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EnableNavigationEvents();
            // The window's own page is the breadcrumb root; back_Click closes the window once only
            // this entry is left.
            nav.AddToBreadCrumb(new NavPage("LBAND - LBR1", EventRouting.SeptentrioLBR1, AddInUI.Instance.Slot));
        }

        /// <summary>
        /// Called when a different theme has been loaded
        /// </summary>
        public override void loadTheme()
        {
            host.ReportThemeChange();
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            if (nav.Count > 1)
            {
                // Pop the page being left and run the command of the one below it.
                NavBar.Navigation.PopCurrentCommand();
                NavPage topCommand = NavBar.Navigation.GetCurrent();
                topCommand.Command.Execute(null, this);
            }
            else
            {
                Window.GetWindow(this).Close();
            }
        }

        private void SeptentrioLBR1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
        }

        private void Status_Executed(object sender, ExecutedRoutedEventArgs e)
        {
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

        private void AccessCode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("AccessCode"))
                nav.AddToBreadCrumb("AccessCode", EventRouting.AccessCode, 3);

            frame.Source = new Uri("AccessCodePage.xaml", UriKind.Relative);
        }

        private void Hints_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Hints"))
                nav.AddToBreadCrumb("Hints", EventRouting.Hints, 4);

            frame.Source = new Uri("HintsPage.xaml", UriKind.Relative);
        }
    }
}
