/*
 * Runs the device window: a frame shows one page at a time, and a nav bar keeps a breadcrumb stack
 * of visited pages. The constructor creates one Navigation, gives it to the nav bar and exposes it
 * through the static Navigator, which other pages read. Window_Loaded puts the root "Solutions"
 * entry at the bottom of that stack. Each command handler adds its page's breadcrumb once, checked
 * by name, and then points the frame at that page's XAML. The back button removes the top entry
 * and re-runs the command of the entry below it, or closes the window once only the root is left.
 */
using Lorlerix.LD6.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
	/// <summary>
	/// Interaction logic for DeviceWindow.xaml
	/// </summary>
	public partial class DeviceWindow
	{
		public Navigation nav;
		HostObject host;
		/// <summary>
		/// Static, so it is shared by every DeviceWindow, and each new window replaces the value
		/// set by the one before.
		/// </summary>
		public static Navigation Navigator
		{
			get;
			private set;
		}


		public DeviceWindow(HostObject Host)
		{
			// This must run first, because NavBar and frame are only created here and the next
			// lines use NavBar.
			this.InitializeComponent();
            
			nav = new Navigation();
			NavBar.Navigation = nav;
			// StatusPage and MainPage reach the window's navigation through this static, so it
			// must be set before those pages load.
			Navigator = NavBar.Navigation;
			host = Host;
		}
		
        /// <summary>
        /// this is used to reset the back button events
        /// </summary>
		public void EnableNavigationEvents()
		{

			if(NavBar != null)
			{
				// Looks up the element named "Back" inside NavBar; the cast throws if that element
				// is not a Button.
				Button back = (Button)NavBar.FindName("Back");
				if(back != null)
				{
					// Removing the handler before adding it keeps one handler attached when this
					// is called again, so one click pops only one entry.
					back.Click -= back_Click;
					back.Click += back_Click;
				}
			}
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.EnableNavigationEvents();

			// Navigation start at the top
			this.nav.AddToBreadCrumb(new NavPage("Solutions", EventRouting.Algorithms, (AddInUI.Instance as DeviceAddInView).Slot));
		}
		

		/// <summary>
		/// With "Solutions" and "Status" on the stack, Count is 2: "Status" is removed and the
		/// command of "Solutions" runs again to show it. With only "Solutions", Count is 1 and the
		/// window closes.
		/// </summary>
		private void back_Click(object sender, RoutedEventArgs e)
		{
			// only go to the previous screen if it isnt at the start
			if(nav.Count > 1)
			{
				NavBar.Navigation.PopCurrentCommand();
				NavPage page = NavBar.Navigation.GetCurrent();
				// Removing the entry does not change the frame; the page is only shown again when
				// its own command runs.
				page.Command.Execute(null,this);
			}
			else
			{
				Window.GetWindow(this).Close();
			}
		}
		
		#region Navigation Menu Buttons
        /* The following 3 methods are the basic navigation methods. Navigation can be either via the navigation buttons, or via a cross linked button.
         */

		private void Algorithms_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            
            // No breadcrumb is added here, because the root entry from Window_Loaded already
            // stands for this page.
            this.frame.Source = new Uri("MainPage.xaml", UriKind.Relative);
		}


		private void Status_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The name check stops a second entry being added when this command runs again, for
			// example when back_Click re-executes it.
			if(!nav.Contains("Status"))
			{
				nav.AddToBreadCrumb("Status", EventRouting.Status, 1);
			}

			this.frame.Source = new Uri("StatusPage.xaml", UriKind.Relative);
			
		}
		

		private void Config_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if(!nav.Contains("Config"))
			{
				nav.AddToBreadCrumb("Config", EventRouting.Config, 2);
			}

			this.frame.Source = new Uri("ConfigPage.xaml", UriKind.Relative);
		}
		#endregion

        #region Info Pages
        /* These methods deal with the 5 different available pages - info1,..,info5, they open a simple page with some status values inside.
         */
		
        private void Info1_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if(!nav.Contains("Info1"))
			{
                // The info and read-value handlers follow the same pattern: they add the
                // breadcrumb once, then load the page.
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


        private void Info3_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info3"))
            {
                nav.AddToBreadCrumb("Info3", EventRouting.Info3, 666);
            }
            
            this.frame.Source = new Uri("Info3Page.xaml", UriKind.Relative);
        }


        private void Info4_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info4"))
            {
                nav.AddToBreadCrumb("Info4", EventRouting.Info4, 666);
            }

            this.frame.Source = new Uri("Info4Page.xaml", UriKind.Relative);
        }


        private void Info5_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("Info5"))
            {
                nav.AddToBreadCrumb("Info5", EventRouting.Info5, 666);
            }

            this.frame.Source = new Uri("Info5Page.xaml", UriKind.Relative);
        }
        #endregion


        #region Read Values

        private void ReadElevMask_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadElevMask"))
            {
                nav.AddToBreadCrumb("ReadElevMask", EventRouting.ReadElevMask, 666);
            }

            this.frame.Source = new Uri("ReadElevMaskPage.xaml", UriKind.Relative);
        }


        private void ReadCorrectionInput_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!nav.Contains("ReadCorrectionInput"))
            {
                nav.AddToBreadCrumb("ReadCorrectionInput", EventRouting.ReadCorrectionInput, 666);
            }

            this.frame.Source = new Uri("ReadCorrectionInputPage.xaml", UriKind.Relative);
        }
        #endregion
        

		/// <summary>
		/// Report the theme change to the host
		/// </summary>
		public override void loadTheme()
		{
            // host comes from the constructor, so the theme change goes to whichever host object
            // created this window.
            host.ReportThemeChange();
		}
	}
}
