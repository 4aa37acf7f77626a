/*
 * Runs the applications menu page on the LCD window, using itself as DataContext and exposing
 * visibility and availability properties worked out from Settings.App.Mode, the live process list
 * and a local Windows service. Launcher start, exit and kill events and mode changes all go
 * through App_ModeChanged, which re-raises every bound property, while a one-second timer
 * re-raises only QCModeAvailable. Button handlers confirm through a modal DialogPage before asking
 * the LD6 state machine singleton to launch, close, start QC or exit QC. Each subscription made in
 * Window_Loaded has a matching removal in Window_Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine;
using System.Diagnostics;
using System.ServiceProcess;

namespace Lorlerix.LD6
{
    public partial class ApplicationsWindow : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Matched against running process names as a case-insensitive substring, so any process
        /// whose name contains this text counts as Dravonix running.
        /// </summary>
        const string dravonixAppId = "Dravonix";
        /// <summary>
        /// Compared by exact equality with launcher app IDs in Launcher_ApplicationStarted; unlike
        /// dravonixAppId, it is never used as a process-name match.
        /// </summary>
        const string fileManagerAppId = "FileManager";

        const string dravonixMessage = "Are you sure you want to launch Dravonix? If you are in any doubt please press No.";
        const string dravonixCloseMessage = "Are you sure you want to close Dravonix? If you are in any doubt please press No.";
        const string startQCMessage = "Are you sure you want to start QC Mode? If you are in any doubt please press No.";
        /// <summary>
        /// QC_Click shows this only when the data logger keeps logs for more than 3 days, and
        /// accepting it calls setMaxAgeDays(3), so the number in the text and that argument must
        /// change together.
        /// </summary>
        const string loggingQCMessage = "Logs older than 3 days will be deleted and logging period will be 3 days. Are you sure you want to continue?";
        const string exitQCMessage = "Are you sure you want to exit QC Mode? If you are in any doubt please press No.";
        
        public ApplicationsWindow()
        {
            InitializeComponent();

            // Bindings resolve against this window's own properties, which is why PropertyChanged
            // is raised from this class.
            DataContext = this;
        }

        public Visibility LD6Visibility
        {
            get
            {
                // Collapsed only in Standard mode and Visible in every other mode; QCVisibility
                // below applies the same test to QC mode. Both are refreshed only through
                // App_ModeChanged, not by the timer.
                if (LD6Mode.Standard == Settings.App.Mode)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility QCVisibility
        {
            get
            {
                if (LD6Mode.QC == Settings.App.Mode)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Polled once a second by OnTick, because the Dravonix process list and the algorithms
        /// service state change without raising any event here.
        /// </summary>
        public bool QCModeAvailable
        {
            get
            {
                // All three conditions must hold: Standard mode, no Dravonix process, and the
                // service in any state other than Stopped. For example, with Dravonix running this
                // stays false even while the service is up.
                return
                    ((Settings.App.Mode == LD6Mode.Standard) &&
                    (false == processRunning(dravonixAppId)) &&
                    (true == algorithmsServiceRunning()));
            }
        }

        public bool DravonixAvailable
        {
            get
            {
                // Scans the whole process list on every read, so each RaisePropertyChanged for it
                // costs one Process.GetProcesses call; it is false in any mode other than
                // Standard.
                return
                    (Settings.App.Mode == LD6Mode.Standard) &&
                    (false == processRunning(dravonixAppId));
            }
        }

        /// <summary>
        /// Shown only in Standard mode while an Dravonix process exists; it is the inverse of
        /// DravonixAvailable.
        /// </summary>
        public Visibility CloseDravonixVisibility
        {
            get
            {
                if ((Settings.App.Mode != LD6Mode.Standard) ||
                    (false == processRunning(dravonixAppId)))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool FileManagerAvailable
        {
            get
            {
                // True only in QC mode; no process state is consulted, so launching the File
                // Manager leaves it unchanged.
                return
                    (Settings.App.Mode == LD6Mode.QC);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass string literals; a name that matches no property still raises the event,
        /// but WPF then refreshes no binding.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefixes the title with the page index; for example, PageIndex 2 and the title
            // "Applications" give "2: Applications".
            title.Content = String.Format("{0}: {1}", PageIndex, title.Content);
            // ApplicationKilled and ApplicationExited share one handler, so a killed Dravonix also
            // clears the DravonixRunning flag.
            LD6.StateMachine.LD6.Instance.Launcher.ApplicationKilled += new AppLauncher.ApplicationHandler(Launcher_ApplicationExited);
            LD6.StateMachine.LD6.Instance.Launcher.ApplicationExited += new AppLauncher.ApplicationHandler(Launcher_ApplicationExited);
            LD6.StateMachine.LD6.Instance.Launcher.ApplicationStarted += new AppLauncher.ApplicationHandler(Launcher_ApplicationStarted);
            Settings.App.ModeChanged += new EventHandler<EventArgs>(App_ModeChanged);

            // Removed again in Window_Unloaded by passing the same OnTick method.
            IXMETRA.Timer.Current.AddRepeat(1000, OnTick);
        }

        public void OnTick(object sender, EventArgs args)
        {
            // Only QCModeAvailable is polled; DravonixAvailable and CloseDravonixVisibility use
            // the same process check but refresh only on launcher events, clicks or mode changes.
            RaisePropertyChanged("QCModeAvailable");
        }

        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.Current.Remove(OnTick);
            // Each -= builds a new delegate, which still detaches because delegates to the same
            // method on the same target compare equal.
            LD6.StateMachine.LD6.Instance.Launcher.ApplicationKilled -= new AppLauncher.ApplicationHandler(Launcher_ApplicationExited);
            LD6.StateMachine.LD6.Instance.Launcher.ApplicationExited -= new AppLauncher.ApplicationHandler(Launcher_ApplicationExited);
            LD6.StateMachine.LD6.Instance.Launcher.ApplicationStarted -= new AppLauncher.ApplicationHandler(Launcher_ApplicationStarted);
            Settings.App.ModeChanged -= new EventHandler<EventArgs>(App_ModeChanged);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void LaunchDravonix_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes only when the user confirmed; if the launcher later raises
            // ApplicationStarted, every property is refreshed again through App_ModeChanged.
            if (LaunchApp(dravonixAppId, "Launch Dravonix", dravonixMessage))
            {
                RaisePropertyChanged("DravonixAvailable");
                RaisePropertyChanged("CloseDravonixVisibility");
            }
        }

        void CloseDravonix_Click(object sender, RoutedEventArgs e)
        {
            // No properties are raised here, so the buttons change only once a launcher event or
            // mode change reaches App_ModeChanged.
            bool res = ShowMessageDialog("Close Dravonix", dravonixCloseMessage);

            if (!res)
            {
                // user declined to close Dravonix
                return;
            }

            AppLauncher launcher = LD6.StateMachine.LD6.Instance.Launcher;

            // Launcher stays null until StartLorlerixAppsState creates one; until then the close
            // is skipped without any message.
            if (null != launcher)
            {
                try
                {
                    // An ArgumentException from CloseApp is swallowed, which leaves the window
                    // unchanged.
                    launcher.CloseApp(dravonixAppId);
                }
                catch (ArgumentException)
                {
                    // do nothing
                }
            }
        }

        void filemgr_Click(object sender, RoutedEventArgs e)
        {
            // No confirmation is shown: LaunchApp with no message skips the dialog and returns
            // true.
            if (LaunchApp(fileManagerAppId))
            {
                RaisePropertyChanged("FileManagerAvailable");
            }
        }
        
        void LD6_Click(object sender, RoutedEventArgs e)
        {
            // Exiting QC needs only this one confirmation, unlike QC_Click, which may also change
            // log retention.
            bool res = ShowMessageDialog("Verify QC", exitQCMessage);

            if (res)
            {
                LD6.StateMachine.LD6.Instance.ExitQCMode();
            }
        }

        void QC_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowMessageDialog("Verify QC", startQCMessage))
            {
                // user declined to enter QC mode
                return;
            }

            // The order matters: this check comes after the first confirmation and before
            // StartQCMode, so declining either dialog leaves both the mode and the logger
            // untouched. For example, a max age of 7 days asks again and then sets it to 3, while
            // a max age of 3 or less goes straight to StartQCMode.
            if (LD6.StateMachine.LD6.Instance.AddinHost.DataLoggerProxy.getMaxAgeDays() > 3)
            {
                if (!ShowMessageDialog("Verify QC", loggingQCMessage))
                {
                    // user declined to change logging retention policy
                    return;
                }

                LD6.StateMachine.LD6.Instance.AddinHost.DataLoggerProxy.setMaxAgeDays(3);
            }

            LD6.StateMachine.LD6.Instance.StartQCMode();
        }

        void App_ModeChanged(object sender, EventArgs e)
        {
            // Raises every bound property, so the launcher handlers reuse this method as a full
            // refresh; any new bound property must be added here too.
            RaisePropertyChanged("LD6Visibility");
            RaisePropertyChanged("QCVisibility");
            RaisePropertyChanged("QCModeAvailable");
            RaisePropertyChanged("DravonixAvailable");
            RaisePropertyChanged("CloseDravonixVisibility");
            RaisePropertyChanged("FileManagerAvailable");
        }

        void Launcher_ApplicationStarted(AppLauncher launcher, string appID)
        {
            // Refreshes all six properties, then brings this window to the front when the app that
            // started is the File Manager.
            App_ModeChanged(this, EventArgs.Empty);

            if (appID == fileManagerAppId)
            {
                Activate();
            }
        }

        /// <summary>
        /// Clearing DravonixRunning stops Dravonix from being relaunched at the next startup restore.
        /// </summary>
        void Launcher_ApplicationExited(AppLauncher launcher, string appID)
        {
            App_ModeChanged(this, EventArgs.Empty);

            // Compared by exact ID, not by the substring match that processRunning uses.
            if (appID == dravonixAppId)
            {
                Settings.App.DravonixRunning = false;
            }
        }

        bool LaunchApp(string appID)
        {
            return LaunchApp(appID, null, null);
        }

        bool LaunchApp(string appID, string title, string message)
        {
            // Short-circuits: a null or empty message means no dialog is shown and res is true.
            // Otherwise res is the dialog's answer, so No gives false and nothing is requested.
            bool res = string.IsNullOrEmpty(message) || ShowMessageDialog(title, message);

            if (res)
            {
                LD6.StateMachine.LD6.Instance.host_ApplicationRequested(null, appID);
            }

            return res;
        }

        bool ShowMessageDialog(string title, string message)
        {
            DialogPage dialog = new DialogPage(title, message);
            bool? res = dialog.ShowDialog();

            // ShowDialog returns null when no result was set; that counts as No, so only an
            // explicit true confirms.
            return (res.HasValue && res.Value);
        }

        static bool processRunning(string process)
        {
            Process[] processes = Process.GetProcesses();

            foreach (Process p in processes)
            {
                // A case-insensitive substring match that stops at the first hit; for example,
                // "Dravonix" matches a process named "dravonixhost".
                if (p.ProcessName.ToLower().Contains(process.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        static bool algorithmsServiceRunning()
        {
            // "." is the local machine. Reading ServiceController.Status throws
            // InvalidOperationException when no service of that name exists.
            ServiceController sc = new ServiceController("rtmfvc", ".");

            // Any status other than Stopped counts as running, including StartPending, StopPending
            // and Paused.
            return sc.Status != ServiceControllerStatus.Stopped;
        }
    }
}
