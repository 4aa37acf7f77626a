/*
 * Hosts the device window, in which a frame shows one page at a time. Each command handler first
 * pushes a breadcrumb entry onto a navigation stack, then sets the frame's source. The constructor
 * creates that navigation, gives it to the navigation bar and publishes it through the static
 * Navigator, so pages such as ConfigPage can reach it without a window reference. On load, the
 * back button is wired and the top-level crumb is added. Back then pops a crumb and re-runs the
 * command of the crumb now current, or closes the window when only the top crumb remains.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6;
using Lorlerix.LD6.Infrastructure;
using System.Windows.Input;
using Lorlerix.Device.AddInViews;

namespace Lorlerix.Device.Topcon112T
{
	public partial class DeviceWindow : StaticLD6LCDWindow
	{
        public Lorlerix.LD6.Infrastructure.Navigation nav;
		HostObject host;
		Topcon112T topcon;

        public DeviceWindow(Lorlerix.Device.AddInViews.HostObject Host)
        {
            this.InitializeComponent();
            nav = new Lorlerix.LD6.Infrastructure.Navigation();
            NavBar.Navigation = this.nav;
            // Navigator is static, so it holds the navigation of the most recently constructed
            // window; pages that read it while they are being built see that one.
            Navigator = nav;
            host = Host;
            topcon = Topcon112T.Instance;
        }

        public void EnableNavigationEvents() 
        {
            if (NavBar != null)
		    {
			    Button back = (Button)NavBar.FindName("Back");
			    if (back!=null)
			    {
					// Removing before adding keeps exactly one subscription even when
					// EnableNavigationEvents runs more than once.
					back.Click -= back_Click;
					back.Click += back_Click;
			    }
            }
	    }
			
	    public static Lorlerix.LD6.Infrastructure.Navigation Navigator 
		{ 
			get; 
			private set; 
		}
	    
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
            EnableNavigationEvents();
            // Add the top level page and ready navigator for use.
			this.nav.AddToBreadCrumb(new NavPage("GNSS - 112T", EventRouting.Topcon112T, AddInUI.Instance.Slot));
		}

		void back_Click(object sender, RoutedEventArgs e)
		{
			// A count of 1 means only the top-level crumb added in Window_Loaded is left, so back
			// closes the window instead of popping it.
			if (nav.Count > 1)
			{
				NavBar.Navigation.PopCurrentCommand();
				NavPage current = NavBar.Navigation.GetCurrent();
				// Executing the current crumb's command runs its matching _Executed handler, which
				// reloads that page into the frame; the Contains guard there stops a second crumb
				// from being added for it.
				current.Command.Execute(null, this);
			}
			else
			{
				Window msg = Window.GetWindow(this);
				msg.Close();
			}
		}

        // Main page
        private void Topcon112T_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
        }

		private void Status_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Without this guard, returning to Status through back would push a duplicate crumb on
			// every visit.
			if (!nav.Contains("Status"))
			{
				nav.AddToBreadCrumb("Status", EventRouting.Status, 1);
			}
			this.frame.Source = new Uri("StatusPage.xaml", UriKind.Relative);
		}
		private void Config_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!nav.Contains("Config"))
			{
				nav.AddToBreadCrumb("Config", EventRouting.Config, 2);
			}
			this.frame.Source = new Uri("ConfigPage.xaml", UriKind.Relative);
		}

        private void Hints_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Hints"))
            {
                nav.AddToBreadCrumb("Hints", EventRouting.Hints, 3);
            }
            this.frame.Source = new Uri("HintsPage.xaml", UriKind.Relative);
        }

        private void Info1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info1"))
            {
                nav.AddToBreadCrumb("Info1", EventRouting.Info1, 666);
            }
            this.frame.Source = new Uri("Info1Page.xaml", UriKind.Relative);
        }

        private void Info2_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info2"))
            {
                nav.AddToBreadCrumb("Info2", EventRouting.Info2, 666);
            }
            this.frame.Source = new Uri("Info2Page.xaml", UriKind.Relative);
        }

        private void Info5_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info5"))
            {
                nav.AddToBreadCrumb("Info5", EventRouting.Info5, 666);
            }
            this.frame.Source = new Uri("Info5Page.xaml", UriKind.Relative);
        }

        private void ReadEventMask_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadEventMask"))
            {
                nav.AddToBreadCrumb("ReadEventMask", EventRouting.ReadEventMask, 666);
            }
            this.frame.Source = new Uri("ReadEventMaskPage.xaml", UriKind.Relative);
        }

        

        private void ReadRxConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadRxConfiguration"))
            {
                nav.AddToBreadCrumb("ReadRxConfiguration", EventRouting.ReadRxConfiguration, 666);
            }
            this.frame.Source = new Uri("ReadRxConfigurationPage.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Theme changes are forwarded to the host object passed in at construction.
        /// </summary>
        public override void loadTheme()
        {
            this.host.ReportThemeChange();
        }
    }
}
