/*
 * Hosts the add-ins' views in two panels and uses the page itself as its data context. LoadUI
 * rebuilds the panels and the F-key map from the device manager's lists, starts the alert manager,
 * then raises UILoaded. The constructor must run first, because it creates the map, the alert
 * manager and the host object. Alert changes and theme changes both end in a PropertyChanged for
 * "AlertsManager", so bindings on that property are read again. A theme change is also passed on
 * to every device, algorithm and menu view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.HostViews;
using Lorlerix.LD6.Alerts;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.PE;

namespace Lorlerix.LD6
{
    /// <summary>
    /// The host's main page: the add-ins' views (devices and algorithms, then menu entries), the alert
    /// indicator, and the unit's own actions. F1 upwards open the device views' windows.
    /// </summary>
    public partial class MainPage : UserControl, INotifyPropertyChanged
    {
        private const string hintsFile = "alerthints.xml";

        public event EventHandler UILoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        public MainPage(DataLoggerProxy proxy)
        {
            InitializeComponent();
            // Created here because LoadUI clears and refills this map on each call.
            keyboardNav = new Dictionary<Key, DeviceHostView>();
            AlertsManager = new AlertManager(EventLogger.TheEventLog);
            AlertsManager.AlertsChanged += new AlertManager.AlertsChangedHandler(AlertsManager_AlertsChanged);
            AlertHints.LoadHints(Path.Combine(DeviceManager.Instance.MMIConfigPath, hintsFile));
            HostObject = new HostObject(this, proxy);
            ThemeController.Instance.ThemeChanged += new EventHandler(ThemeController_ThemeChanged);
            // The XAML bindings resolve against this page, so they can bind to AlertsManager and
            // HostObject directly.
            DataContext = this;
        }

        public HostObject HostObject { get; private set; }

        public AlertManager AlertsManager { get; private set; }

        /// <summary>
        /// Filled only by LoadUI; a function key with no entry has no view.
        /// </summary>
        public Dictionary<Key, DeviceHostView> keyboardNav;

        /// <summary>
        /// Lists the add-ins the device manager holds now; called again after each splash screen
        /// sequence, so it starts from empty panels.
        /// </summary>
        public void LoadUI()
        {
            devicePanel.Children.Clear();
            menuPanel.Children.Clear();
            keyboardNav.Clear();

            // WPF numbers the function keys consecutively, so key++ steps F1, F2 and on, and the
            // test below stops after F11. With 13 views, views 1 to 11 get F1 to F11 and the last
            // two get no key, though all 13 are still shown.
            Key key = Key.F1;
            foreach (DeviceHostView view in DeviceViews())
            {
                devicePanel.Children.Add(view);
                if (key <= Key.F11)
                {
                    keyboardNav[key++] = view;
                }
            }
            foreach (DeviceHostView view in DeviceManager.Instance.MenuLst)
            {
                menuPanel.Children.Add(view);
            }

            // Called on every LoadUI, so once for each splash screen sequence.
            AlertsManager.Start();

            // Raised only after both panels are filled and alerts have started; the null check
            // skips it when no handler is attached.
            if (UILoaded != null)
            {
                UILoaded(this, EventArgs.Empty);
            }
        }

        private void AlertsManager_AlertsChanged(AlertManager manager, AlertManager.Operation op)
        {
            // BeginInvoke queues the notification on the page's dispatcher, so PropertyChanged is
            // raised on the UI thread whichever thread raised AlertsChanged. The operation kind is
            // not used.
            Dispatcher.BeginInvoke(new Action(() => RaisePropertyChanged("AlertsManager")));
        }

        private void ThemeController_ThemeChanged(object sender, EventArgs e)
        {
            // The "as" cast yields null when the resource is missing or is not a string, and each
            // view then receives that null.
            string theme = Application.Current.Resources["ThemeName"] as string;
            foreach (DeviceHostView view in DeviceViews())
            {
                view.ThemeChangeReported(theme);
            }
            foreach (DeviceHostView view in DeviceManager.Instance.MenuLst)
            {
                view.ThemeChangeReported(theme);
            }
            // Raised directly rather than through the dispatcher, and only after every view has
            // been told of the theme.
            RaisePropertyChanged("AlertsManager");
        }

        /// <summary>
        /// The module add-ins in slot order, then the algorithms add-in.
        /// </summary>
        private static IEnumerable<DeviceHostView> DeviceViews()
        {
            // Concat keeps order: all device views first, then the entries of the algorithms list
            // that are DeviceHostView. OfType drops any entry that is not.
            return DeviceManager.Instance.DeviceLst.Concat(DeviceManager.Instance.AlgorithmLst.OfType<DeviceHostView>());
        }

        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void alertsButton_Click(object sender, RoutedEventArgs e)
        {
            HostObject.ShowAlertsWindow();
        }

        private void applicationsButton_Click(object sender, RoutedEventArgs e)
        {
            new ApplicationsWindow().Show();
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            DialogPage confirm = DialogPage.YesNoWindow("System Reset", "Reset the LD6 to its factory configuration?");
            // ShowDialog returns a nullable bool, so a closed dialog (null) and No (false) both
            // skip the reset.
            if (confirm.ShowDialog() == true)
            {
                StateMachine.LD6.Instance.StartFactoryReset();
            }
        }

        private void restartButton_Click(object sender, RoutedEventArgs e)
        {
            // Restart and power off ask for no confirmation, unlike reset.
            StateMachine.LD6.Instance.RestartLD6();
        }

        private void powerOffButton_Click(object sender, RoutedEventArgs e)
        {
            StateMachine.LD6.Instance.PowerOffLD6();
        }
    }
}
