/*
 * Backs the settings main page: its buttons open sub-windows (network, hints, stations viewer,
 * logging settings), ask the host window to reload the theme, and boost the backlight. The
 * day/night toggle mirrors the current theme. It is set in the constructor and kept in step by a
 * ThemeChanged subscription held between Loaded and Unloaded. The visibility properties combine
 * the app mode with screen2Visibility, which is fixed in the constructor, to choose which mode
 * controls appear. Each sub-window's page index is the navigator's current index plus a fixed
 * suffix.
 */
namespace Lorlerix.Device.LD6
{
    using System.Windows;
    using System.Windows.Controls;
    using static IXMETRA.Timer;
    using Lorlerix.API.Logging;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Device.TTP;
    using Lorlerix.LD6.Infrastructure;

    using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Controls.Primitives;
    using IXMETRA.Coord;
    using Lorlerix.Device.LD6.ViewModel;
    using Lorlerix.Utils;

    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        private const string startQCModeMessage = "For External QC Mode an External COM Port needs to be configured for GNSS Raw.\r\n\r\nAre you Sure?";
        private const string startLD6ModeMessage = 
            "Are you Sure?";

        /// <summary>
        /// Backlight state captured when the boost button is pressed; each timer tick requests the
        /// opposite of this value.
        /// </summary>
        private bool BackLightState;

        /// <summary>
        /// Computed once in the constructor, so later changes to LD6Screens are not reflected in
        /// Screen2Visibility.
        /// </summary>
        private Visibility screen2Visibility;

        private ConfigurationDB db = ConfigurationDB.TheConfigurationDB;

        /// <summary>
        /// Initialises a new instance of the <see cref="MainPage"/> class.
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();

           
            this.routingButton.DataContext = TTP.Instance;

            this.dayNightButton.IsChecked = AddInUI.Instance.CurrentTheme == "NightTheme"; // If daynight is ON then theme is night, so opposite is true

            this.screen2Visibility = LD6Screens.Apps != LD6Screens.LD6 ? Visibility.Visible : Visibility.Collapsed; 

        }

		public Visibility Screen2Visibility
		{
			get { return this.screen2Visibility; }
		}


        /// <summary>
        /// Invoked when <see cref="E:System.Windows.FrameworkElement.Loaded"/> is raised.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on Loaded and unsubscribing on Unloaded stops the AddInUI singleton from
            // calling this page after it leaves the tree.
            AddInUI.Instance.ThemeChanged += ThemeChanged;
        }

        /// <summary>
        /// Invoked when an element is no longer connected to a main object's tree.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            AddInUI.Instance.ThemeChanged -= ThemeChanged;
        }

        public void ThemeChanged(object sender, EventArgs args)
        {
            this.dayNightButton.IsChecked = AddInUI.Instance.CurrentTheme == "NightTheme"; // If daynight is ON then theme is night, so opposite is true
        }

        public void loadTheme()
        {

            // Tell TTP to reload the Theme from the TTP.
            DeviceWindow mainWindow = (DeviceWindow)Window.GetWindow(this);
            // Requires the page to sit inside a DeviceWindow; the theme reload itself is requested
            // through its Host.
            mainWindow.Host.ReportThemeChange();
        }



        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            loadTheme();

        }

       private void NetworkButton_Click(object sender, RoutedEventArgs e)
	   {
		   NetworkPage networkWindow = new NetworkPage();
		   networkWindow.Show();
	   }

        private void Hints_Click(object sender, RoutedEventArgs e)
        {
        
            HintsPage hintsWindow = new HintsPage();

            // Index is the navigator's current index plus '.3', e.g. '0' gives '0.3'.
            hintsWindow.PageIndex = DeviceWindow.Navigator.CurrentIndex + "." + 3.ToString();

            hintsWindow.Show();
        }


        private void BackLight_Click(object sender, RoutedEventArgs e)
        {
            BackLightState = TTP.TheBackLight.LightState;

            // Starts a repeating one-second UI timer (1000 ms in ticks); OnLightTick removes it
            // once the light has flipped.
            UI.FireEvery(new TimeSpan(TimeSpan.TicksPerMillisecond * 1000L), OnLightTick);
        }

        protected void OnLightTick()
        {
            try
            {
                // Requests the opposite of the captured state on every tick until the reported
                // state confirms the change.
                TTP.Instance.SetBacklightBoost(!this.BackLightState);

                // Stops the timer once the reported state is the opposite of the captured one;
                // e.g. captured off and reported on removes it, while captured off and still
                // reported off keeps it running.
                if (this.BackLightState == !TTP.TheBackLight.LightState)
                {
                    UI.Remove(OnLightTick);
                }
            }
            catch (Exception ee)
            {
                // The exception is logged as a warning and the timer stays registered, so the next
                // tick tries again.
                EventReport report = new EventReport("Caught Exception", EventType.Warning, "System", ee.Message);
                EventLogger.TheEventLog.Add(report);
            }

            
        }

        /// <summary>
        /// EventHandler-shaped overload that forwards to the parameterless tick.
        /// </summary>
        public void OnLightTick(object sender, EventArgs args)
        {
            this.OnLightTick();
        }

        private void StationsViewer_Click(object sender, RoutedEventArgs e)
        {
            StationsDatabaseViewer StationsViewer = new StationsDatabaseViewer();

            StationsViewer.PageIndex = DeviceWindow.Navigator.CurrentIndex + "." + 12;

            StationsViewer.Show();
        }

        private void DayNightModeButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ToggleDayNightMode_Click(object sender, RoutedEventArgs e)
        {
            loadTheme();

        }

        public bool NotInQCMode
        {
            get
            {
				// True in every mode other than LD4 and LD6.
				return Settings.App.Mode != LD6Mode.LD4 && Settings.App.Mode != LD6Mode.LD6;
            }
        }

        private void DataLogging_Click(object sender, RoutedEventArgs e)
        {


		   EditLoggingSettings loggingSettingsWindow = new EditLoggingSettings();

		   loggingSettingsWindow.PageIndex = DeviceWindow.Navigator.CurrentIndex + "." + 18.ToString();
		   loggingSettingsWindow.Show();


        }
 

        private bool ShowMessageDialog(string title, string message)
        {

            DialogPage dialog = new DialogPage(title, message);

            // Launch dialog

            bool? result = dialog.ShowDialog();

            // A null result, as when the dialog closes without setting one, counts as false.
            return (result == true);
        }


        public Visibility extQCModeVisibility
        {
            get
            {
                // Visible only in Normal mode with screen 2 collapsed.
                if (Settings.App.Mode == LD6Mode.Normal && this.Screen2Visibility == Visibility.Collapsed)
                {
                    
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility ld6ModeVisibility
        {
            get
            {
				// Visible in LD6 or LD4 mode with screen 2 collapsed; the modes exclude Normal, so
				// this and extQCModeVisibility are never visible together.
				if ((Settings.App.Mode == LD6Mode.LD6 || Settings.App.Mode == LD6Mode.LD4) && this.Screen2Visibility == Visibility.Collapsed)
                {
                    
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

    }
}
