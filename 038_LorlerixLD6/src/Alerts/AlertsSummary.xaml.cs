/*
 * A touch-screen window that shows up to eight alert sources from an AlertManager as buttons and
 * opens a modal details view for the one pressed. The window is its own DataContext, so the XAML
 * binds to the numbered Title, Visibility and Event properties, which are worked out from the
 * manager each time they are read. Refresh raises PropertyChanged for one slot's three properties.
 * It runs for all eight slots when the theme changes, when the alert list changes and when the
 * window is activated, except while a details dialog is open. Backlight boost is turned on when
 * the window is activated and off when it closes. OnClosing also removes the handlers that the
 * constructor added.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;
using Lorlerix.Utils;

namespace Lorlerix.LD6.Alerts
{
    public partial class AlertSummary : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Each slot index from 0 to this count minus one needs its own Title, Visibility and Event
        /// property and a button Tag. The refresh loops use this count to build property names.
        /// </summary>
        private const int cButtonCount = 8;  // 8 buttons, and no more.

        private Button[] deviceButton = new Button[cButtonCount];
        private AlertManager alerts;
        private AlertDetails detailsViewer;

        /// <summary>
        /// Each button's Tag holds its slot index, which AlertButtonClick unboxes to pick the event
        /// list. Both subscriptions made here are removed again in OnClosing.
        /// </summary>
        public AlertSummary(AlertManager alerts)
        {
            InitializeComponent();
            ThemeController.Instance.ThemeChanged += new EventHandler(ThemeChanged);

            this.Activated += new EventHandler(AlertSummary_Activated);

            button0.Tag = 0;
            button1.Tag = 1;
            button2.Tag = 2;
            button3.Tag = 3;
            button4.Tag = 4;
            button5.Tag = 5;
            button6.Tag = 6;
            button7.Tag = 7;
            // The slot properties read this manager every time they are read. It must be set
            // before the first binding pass or refresh.
            this.alerts = alerts;

            alerts.AlertsChanged += new AlertManager.AlertsChangedHandler(alerts_AlertsChanged);
        }

        /// <summary>
        /// Hides the base PageTitle with new, so only callers that use an AlertSummary reference
        /// get this text. The format is filled with constant arguments and always gives "0.5:
        /// Current Alerts".
        /// </summary>
        public new string PageTitle
        {
            get { return string.Format("{0}.{1}: Current Alerts", 0, 5); }
        }

        #region Property Generation

        /// <summary>
        /// Slot N is filled when AlertSourceCount is greater than N. For example, with three
        /// sources, slots 0 to 2 are visible, and slots 3 to 7 are collapsed with an empty title
        /// and a null event list. The title comes from the Source of the first event in that
        /// source's list.
        /// </summary>
        public string Title0
        {
            get { return alerts.AlertSourceCount > 0 ?
                                            alerts[0][0].Source.ToMultiLine() : ""; }
        }

        /// <summary>
        /// Collapsed, not Hidden, so an empty slot takes up no layout space.
        /// </summary>
        public Visibility Visibility0
        {
            get { return alerts.AlertSourceCount > 0 ?
                                            Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event0
        {
            get { return alerts.AlertSourceCount > 0 ? alerts[0] : null; }
        }

        public string Title1
        {
            get { return alerts.AlertSourceCount > 1 ?
                                            alerts[1][0].Source.ToMultiLine() : ""; }
        }

        public Visibility Visibility1
        {
            get { return alerts.AlertSourceCount > 1 ?
                                            Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event1
        {
            get { return alerts.AlertSourceCount > 1 ? alerts[1] : null; }
        }

        public string Title2
        {
            get { return alerts.AlertSourceCount > 2 ?
                                            alerts[2][0].Source.ToMultiLine() : ""; }
        }

        public Visibility Visibility2
        {
            get { return alerts.AlertSourceCount > 2 ?
                                            Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event2
        {
            get { return alerts.AlertSourceCount > 2 ? alerts[2] : null; }
        }

        public string Title3
        {
            get { return alerts.AlertSourceCount > 3 ? alerts[3][0].Source.ToMultiLine() : ""; }
        }

        public Visibility Visibility3
        {
            get { return alerts.AlertSourceCount > 3 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event3
        {
            get { return alerts.AlertSourceCount > 3 ? alerts[3] : null; }
        }

        public string Title4
        {
            get { return alerts.AlertSourceCount > 4 ?
                                            alerts[4][0].Source.ToMultiLine() : ""; }
        }

        public Visibility Visibility4
        {
            get { return alerts.AlertSourceCount > 4 ?
                                            Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event4
        {
            get { return alerts.AlertSourceCount > 4 ? alerts[4] : null; }
        }
        
        public string Title5
        {
            get { return alerts.AlertSourceCount > 5 ?
                                            alerts[5][0].Source.ToMultiLine() : ""; }
        }

        public Visibility Visibility5
        {
            get { return alerts.AlertSourceCount > 5 ?
                                            Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event5
        {
            get { return alerts.AlertSourceCount > 5 ? alerts[5] : null; }
        }

        public string Title6
        {
            get { return alerts.AlertSourceCount > 6 ?
                                            alerts[6][0].Source.ToMultiLine() : ""; }
        }

        public Visibility Visibility6
        {
            get { return alerts.AlertSourceCount > 6 ?
                                            Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event6
        {
            get { return alerts.AlertSourceCount > 6 ? alerts[6] : null; }
        }

        public string Title7
        {
            get { return alerts.AlertSourceCount > 7 ?
                                            alerts[7][0].Source.ToMultiLine() : ""; }
        }

        public Visibility Visibility7
        {
            get { return alerts.AlertSourceCount > 7 ?
                                            Visibility.Visible : Visibility.Collapsed; }
        }

        public AlertEventList Event7
        {
            get { return alerts.AlertSourceCount > 7 ? alerts[7] : null; }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Turns on backlight boost each time the window gets focus. This runs in addition to the
        /// separate Activated handler that refreshes the slots.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            TTP.Instance.SetBacklightBoost(true);
            base.OnActivated(e);
        }

        /// <summary>
        /// Undoes what the constructor and OnActivated set up. Unsubscribing keeps the theme
        /// controller and alert manager from holding on to this window after it closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            TTP.Instance.SetBacklightBoost(false);
            ThemeController.Instance.ThemeChanged -= new EventHandler(ThemeChanged);
            alerts.AlertsChanged -= new AlertManager.AlertsChangedHandler(alerts_AlertsChanged);

            base.OnClosing(e);
        }
        public override void loadTheme()
        {
            ThemeController.Instance.loadTheme();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// A theme change redraws the window and raises change notices for all 24 slot properties,
        /// so bound brushes and text are read again.
        /// </summary>
        private void ThemeChanged(object sender, EventArgs args)
        {
            this.InvalidateVisual();

            for (int button = 0; button < cButtonCount; button++)
            {
                Refresh(button);
            }
        }
    
        /// <summary>
        /// The names are built from a prefix plus the index. For example, index 3 raises
        /// Visibility3, Event3 and Title3. If a slot property is renamed, its binding stops
        /// updating without any error.
        /// </summary>
        private void Refresh(int buttonIndex)
        {
            string buttonSuffix = buttonIndex.ToString();

            RaisePropertyChanged("Visibility" + buttonSuffix);
            RaisePropertyChanged("Event" + buttonSuffix);
            RaisePropertyChanged("Title" + buttonSuffix);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Binding to itself is what connects the XAML to the numbered slot properties.
        /// </summary>
        private void StaticLD6LCDWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
        }

       private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
        }

       /// <summary>
       /// Ignores the operation kind and refreshes every slot, because adding or removing one
       /// source can shift which source sits in each later slot.
       /// </summary>
       private void alerts_AlertsChanged(AlertManager manager, AlertManager.Operation op)
        {
            for (int button = 0; button < cButtonCount; button++)
            {
                Refresh(button);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is null when nothing is bound yet, and then no notice is sent.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The sender must be the large-button type and must carry an int Tag, or the casts throw.
        /// ShowDialog blocks until the details window closes. While it is open, detailsViewer stays
        /// non-null so that AlertSummary_Activated skips its refresh.
        /// </summary>
        private void AlertButtonClick(object sender, RoutedEventArgs e)
        {
            LD6LCDLargeButton button = (LD6LCDLargeButton)sender;
            int buttonIndex = (int)button.Tag;
            AlertEventList selected = alerts[buttonIndex];

            detailsViewer = new AlertDetails(selected);
            detailsViewer.ShowDialog();
            detailsViewer = null;

            // After the details view closes, the summary closes itself only when no alerts remain
            // in any source.
            if (alerts.TotalAlertCount == 0)
            {
                this.Close();
            }
            
        }

        /// <summary>
        /// With no details dialog open, activation refreshes all eight slots so the list matches
        /// the current alerts.
        /// </summary>
        void AlertSummary_Activated(object sender, EventArgs e)
        {
            if (this.detailsViewer != null)
            {
                // If the window is activated while the details viewer is shown, then it means that we
                // have a multi-window set. This means things get confusing. So don't actually do anything
                // with this activation - it's a result of the (slightly) wonky way we are displaying
                // multiple windows, and really doesn't mean anything to us.
                return;
            }

            for (int button = 0; button < cButtonCount; button++)
            {
                Refresh(button);
            }
        }

    }
}
