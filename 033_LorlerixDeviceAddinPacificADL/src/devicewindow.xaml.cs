namespace Lorlerix.DeviceAddin.PacificADL
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Lorlerix.Device.AddInViews;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.LD6.Infrastructure;
    using IXMETRA;


    /// <summary>
    /// Logic for an example of an AddIn settings window for an LD6 LCD device
    /// </summary>
    public partial class DeviceWindow : StaticLD6LCDWindow
    {
        /// <summary>
        /// Supplied at construction and used only to report theme changes.
        /// </summary>
        private HostObject host;                                    //Local reference to the host object
        private DialogPage pleaseWait;                              //A dialog to show, while we wait for the module to enter command mode

        /// <summary>
        /// Defaults to DateTime.MinValue, so the first entry into command mode never waits for
        /// recovery.
        /// </summary>
        private DateTime configMenuExited = new DateTime();
        /// <summary>
        /// Minimum gap kept between leaving command mode and entering it again.
        /// </summary>
        private TimeSpan adlRecoveryTime = TimeSpan.FromSeconds(7); //Time for ADL to recover

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Host">The Host object</param>
        public DeviceWindow(HostObject Host)
        {
            InitializeComponent();
            // The navigation object must exist before Navigator is published, because pages such
            // as StatusPage read the static Navigator in their own constructors.
            NavBar.Navigation = new LD6.Infrastructure.Navigation();   //Boot the navigation object
            Navigator = NavBar.Navigation;
            host = Host;
        }
        /// <summary>
        /// A reference to the LD6LCD-specific navigator object.
        /// </summary>
        public static LD6.Infrastructure.Navigation Navigator { get; private set; }

        /// <summary>
        /// This method is used in the main page, but needs to be called after decals are loaded or else it crashes. So we call this from there itself, instead
        /// of having it call itself when that main page is loaded.
        /// </summary>
        public void EnableNavigationEvents()
        {
            if (NavBar != null)
            {
                Button back = NavBar.FindName("Back") as Button;
                if (back != null)
                {
                    // Removing before adding keeps a single handler when this is called from both
                    // the window and the main page.
                    back.Click -= new RoutedEventHandler(back_Click);
                    back.Click += new RoutedEventHandler(back_Click);
                } 
            }
        }

        /// <summary>
        /// Loaded event handler for the window
        /// </summary>        
        private void Window_Loaded(object sender, RoutedEventArgs e) 
        {
            EnableNavigationEvents();
            NavBar.Navigation.AddToBreadCrumb(new NavPage("UHF - ADL", Lorlerix.DeviceAddin.PacificADL.EventRouting.PacificADL, AddInUI.Instance.Slot));
        }

        /// <summary>
        /// Unload event handler for the window
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e) 
        {
            // Leaving the window always returns the module to DATA mode and stamps the exit time
            // for the recovery delay.
            AddInUI.Instance.CorrectionDevice.OperatingMode = "DATA";   //Return to operating mode
            configMenuExited = DateTime.Now;
        }

        /// <summary>
        /// Fired when the back button clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void back_Click(object sender, RoutedEventArgs e) 
        {
            // Going back from any page leaves command mode, even when the page was not the config
            // page.
            AddInUI.Instance.CorrectionDevice.OperatingMode = "DATA";   //Return to operating mode
            configMenuExited = DateTime.Now;

            // A breadcrumb with one entry means the root page is showing, so back closes the
            // window instead.
            if (NavBar.Navigation.Count > 1) 
            {
                NavBar.Navigation.PopCurrentCommand();  //Remove the current page from the breadcrumb
                NavPage page = NavBar.Navigation.GetCurrent();
                page.Command.Execute(null, this);       //Go back to the previous page
                return;
            }

            //Nothing left to go back to, so close the window
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Fired when the "main" button is clicked.
        /// </summary>
        private void PacificADL_Executed(object sender, ExecutedRoutedEventArgs e) 
        {
            frame.Source = new Uri("MainPage.xaml", UriKind.Relative); 
        }

        /// <summary>
        /// Fired when the "status" button is clicked.
        /// </summary>
        private void Status_Executed(object sender, ExecutedRoutedEventArgs e) 
        {
            if (!NavBar.Navigation.Contains("Status")) //Make sure this marker isn't already here
            {
                NavBar.Navigation.AddToBreadCrumb("Status", EventRouting.Status, 1); //Add the marker to the breadcrumb
            }
            frame.Source = new Uri("StatusPage.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Fired when the "config" button is click.
        /// </summary>
        private void Config_Executed(object sender, ExecutedRoutedEventArgs e) 
        {
            // Nothing changes if the user declines; only an explicit Yes continues.
            DialogPage warning = DialogPage.YesNoWindow("Entering Command Mode", "Entering command mode may cause output of RTCM to cease until the window is closed.\r\n\r\nDo you wish to continue?");
            //Show the warning page, and wait for a user response
            bool? result = warning.ShowDialog();

            //If the result is good, prepare to switch mode (IE show the dialog, and switch into command mode)
            if ((result == true) && (result != null))
            {
                pleaseWait = DialogPage.NoButtons("Please wait.", "Waiting for UHF device...\r\n\r\nThis can take several seconds, dependent on how much data is being processed by the card");
                // Kept on top so the wait notice stays visible over the window while the mode
                // change runs.
                pleaseWait.Topmost = true;
                pleaseWait.Show();

                // For example, re-entering 3 seconds after exit waits the remaining 4 seconds of
                // the 7-second recovery time.
                TimeSpan timeSinceLastExit = DateTime.Now - configMenuExited;
                // A negative span would otherwise make the subtraction below exceed the recovery
                // time.
                if (timeSinceLastExit.TotalSeconds < 0)
                    // The clock has gone backwards; just wait the full recovery time.
                    Timer.Current.SetToFireAfter(ChangeOperatingMode, adlRecoveryTime);
                else if (timeSinceLastExit < adlRecoveryTime)
                    // Ensure we leave time for ADL to recover...
                    Timer.Current.SetToFireAfter(ChangeOperatingMode, adlRecoveryTime - timeSinceLastExit);
                else
                    // We've been gone longer than the recovery time, we can change modes now.
                    ChangeOperatingMode();
            }
        }

        /// <summary>
        /// Fired when the "hints" button is clicked.
        /// </summary>
        private void Hints_Executed(object sender, ExecutedRoutedEventArgs e) 
        {
            if (!NavBar.Navigation.Contains("Hints")) //Make sure this marker isn't already here
            {
                NavBar.Navigation.AddToBreadCrumb("Hints", EventRouting.Hints, 3); //Add the marker to the breadcrumb
            }
            frame.Source = new Uri("HintsPage.xaml", UriKind.Relative);
        }

        #region helper
        /// <summary>
        /// Timer callback that starts the change into COMMAND mode.
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="args">The event arguments</param>
        private void ChangeOperatingMode(object sender, EventArgs args) 
        { 
            // Adapter so the timer can call the parameterless overload.
            ChangeOperatingMode(); 
        }

        /// <summary>
        /// Change the mode, or continue if already there
        /// </summary>
        private void ChangeOperatingMode() 
        {
            // Already in COMMAND mode, so the config page opens at once without waiting for an
            // event.
            if (AddInUI.Instance.CorrectionDevice.OperatingMode == "COMMAND") 
                OperatingModeChanged();
            else 
            {
                // The handler is attached before the mode is set so a change reported straight
                // away is not missed.
                AddInUI.Instance.CorrectionDevice.OperatingModeChanged += new Lorlerix.API.DataUpdateHandler(OperatingModeChanged);
                AddInUI.Instance.CorrectionDevice.OperatingMode = "COMMAND";
                // If no mode change arrives within 20 seconds, ModeChangeTimedOut closes the wait
                // dialog and reports failure.
                Timer.Current.SetToFireAfter(ModeChangeTimedOut, TimeSpan.FromSeconds(20));
            }
        }
        /// <summary>
        /// Called when the operating mode has changed
        /// </summary>
        private void OperatingModeChanged()
        {
            // Both this and the timeout close pleaseWait; whichever runs first also removes the
            // other route, the timeout timer here and the mode handler there.
            pleaseWait.Close();
            pleaseWait = null;

            //Untie the delegate on OperatingModeChanged back into here
            AddInUI.Instance.CorrectionDevice.OperatingModeChanged -= new Lorlerix.API.DataUpdateHandler(OperatingModeChanged);
            // Cancels the 20-second timeout so the error dialog does not appear after success.
            Timer.Current.Remove(ModeChangeTimedOut);

            //If this page hasn't already been added to the breadcrumb...            
            if (!NavBar.Navigation.Contains("Config"))
                NavBar.Navigation.AddToBreadCrumb("Config", EventRouting.Config, 2);

            //Show the page
            frame.Source = new Uri("ConfigPage.xaml", UriKind.Relative);  
        }

        /// <summary>
        /// Called when the COMMAND mode change operation timed out
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="args">The event arguments</param>
        private void ModeChangeTimedOut(object sender, EventArgs args)
        {
            pleaseWait.Close();
            pleaseWait = null;

            //Untie the delegate on OperatingModeChanged back into here
           AddInUI.Instance.CorrectionDevice.OperatingModeChanged -= new Lorlerix.API.DataUpdateHandler(OperatingModeChanged);

            // The device stays in whatever mode it reached; the user has to retry from the main
            // page.
            DialogPage error = DialogPage.ConfirmWindow("Error", "Unable to change into command mode.\r\n\r\nPlease retry. If problem persists, contact Lorlerix Helpdesk");
            error.ShowingError = true;
            error.ShowDialog();
        }
        #endregion helper

        /// <summary>
        /// Request theme changes
        /// </summary>
        public override void loadTheme()
        {
            // Theme loading is handed to the host.
            host.ReportThemeChange();
        }
    }
}
