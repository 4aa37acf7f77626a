/*
 * Shows up to seven status monitors as numbered lights. For each slot 0 to 6 it exposes a
 * visibility, name, error level, summary and text-status visibility, bound by fixed property
 * names. Monitors are appended to an internal list either from an assigned StatusMonitorSet or one
 * at a time, and slot N reads the list's Nth entry, with fallbacks when the list is shorter. While
 * the control is loaded outside the designer, a one-second timer raises change notices for the
 * Status and Summary properties of every listed monitor, so bindings poll their current values.
 * Visibilities and names are not re-raised by that timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for DeviceStatusViewer.xaml
    /// </summary>
    public partial class DeviceStatusViewer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the last assigned set; the displayed monitors come from the monitors list, not
        /// from this field.
        /// </summary>
        private Lorlerix.API.Tools.StatusMonitor.StatusMonitorSet monitorSet
            = new Lorlerix.API.Tools.StatusMonitor.StatusMonitorSet();

        /// <summary>
        /// Insertion order fixes which light index each monitor gets.
        /// </summary>
        private List<Lorlerix.API.Tools.StatusMonitor.IStatusMonitor> monitors =
            new List<Lorlerix.API.Tools.StatusMonitor.IStatusMonitor>();

        /// <summary>
        /// Reaches bindings only through ShowIcons; nothing else here reads it.
        /// </summary>
        private bool showIcons = false;
        /// <summary>
        /// When false, CurrentVisibility collapses disabled monitors.
        /// </summary>
        private bool showDisabled = false;

        /// <summary>
        /// Per-monitor override for the text status line. A monitor with no entry shows it.
        /// </summary>
        private Dictionary<Lorlerix.API.Tools.StatusMonitor.IStatusMonitor, bool> detailedStatusDisplay =
            new Dictionary<Lorlerix.API.Tools.StatusMonitor.IStatusMonitor, bool>();

        public DeviceStatusViewer()
        {
            InitializeComponent();
        }

        public Lorlerix.API.Tools.StatusMonitor.StatusMonitorSet StatusMonitors
        {
            get { return monitorSet; }
            set
            {
                // Monitors from the new set are appended. Entries from earlier assignments or
                // AddMonitor calls stay in the list ahead of them and keep their indexes.
                monitorSet = value;
                foreach (Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor in monitorSet.Monitors)
                {
                    AddMonitor(monitor);
                }
                this.DataContext = this;
            }
        }

        public void AddMonitor(Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor)
        {
            monitors.Add(monitor);
            this.DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The guard keeps the timer from starting in a design surface.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // OnRefresh is registered with a one-second interval. Unloaded removes it, and a
                // reload registers it again.
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(1), OnRefresh);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                IXMETRA.Timer.UI.Remove(OnRefresh);
            }
        }

        public bool ShowIcons
        {
            get { return showIcons; }
            set
            {
                showIcons = value;
                RaisePropertyChanged("ShowIcons");
            }
        }

        /// <summary>
        /// Raises no change notice, unlike ShowIcons, so the new value applies only when the
        /// Visibility bindings are next read.
        /// </summary>
        public bool ShowDisabledMonitors
        {
            get { return showDisabled; }
            set
            {
                showDisabled = value;
            }
        }

        /// <summary>
        /// Raises no notice either; the change takes effect on the next read of that slot's
        /// TextStatusVisibility.
        /// </summary>
        public void ShowSpecificStatus(Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor, bool visible)
        {
            detailedStatusDisplay[monitor] = visible;
        }

        // LIGHT ZERO

        public Visibility Visibility0
        {
            get { return CurrentVisibility(0); }
        }

        /// <summary>
        /// An out-of-range slot reads as "unknown", with an Unknown error level and an empty
        /// summary. The same pattern repeats for slots 1 to 6.
        /// </summary>
        public string Name0
        {
            get { return monitors.Count > 0 ? monitors[0].StatusName : "unknown"; }
        }

        public Lorlerix.API.ErrorLevelMode Status0
        {
            get { return monitors.Count > 0 ? monitors[0].ErrorLevel : Lorlerix.API.ErrorLevelMode.Unknown; }
        }

        public Visibility TextStatusVisibility0
        {
            get { return CurrentTextStatusVisibility(0); }
        }

        public string Summary0
        {
            get { return monitors.Count > 0 ? monitors[0].StatusReport : ""; }
        }

        // LIGHT ONE

        public Visibility Visibility1
        {
            get { return CurrentVisibility(1); }
        }

        public string Name1
        {
            get { return monitors.Count > 1 ? monitors[1].StatusName : "unknown"; }
        }

        public Lorlerix.API.ErrorLevelMode Status1
        {
            get { return monitors.Count > 1 ? monitors[1].ErrorLevel : Lorlerix.API.ErrorLevelMode.Unknown; }
       }

        public Visibility TextStatusVisibility1
        {
            get { return CurrentTextStatusVisibility(1); }
        }

        public string Summary1
        {
            get { return monitors.Count > 1 ? monitors[1].StatusReport : ""; }
        }

        // LIGHT TWO

        public Visibility Visibility2
        {
            get { return CurrentVisibility(2); }
        }

        public string Name2
        {
            get { return monitors.Count > 2 ? monitors[2].StatusName : "unknown"; }
        }

        public Lorlerix.API.ErrorLevelMode Status2
        {
            get { return monitors.Count > 2 ? monitors[2].ErrorLevel : Lorlerix.API.ErrorLevelMode.Unknown; }
        }

        public Visibility TextStatusVisibility2
        {
            get { return CurrentTextStatusVisibility(2); }
        }

        public string Summary2
        {
            get { return monitors.Count > 2 ? monitors[2].StatusReport : ""; }
        }

        // LIGHT THREE

        public Visibility Visibility3
        {
            get { return CurrentVisibility(3); }
        }

        public string Name3
        {
            get { return monitors.Count > 3 ? monitors[3].StatusName : "unknown"; }
        }

        public Lorlerix.API.ErrorLevelMode Status3
        {
            get { return monitors.Count > 3 ? monitors[3].ErrorLevel : Lorlerix.API.ErrorLevelMode.Unknown; }
        }

        public Visibility TextStatusVisibility3
        {
            get { return CurrentTextStatusVisibility(3); }
        }

        public string Summary3
        {
            get { return monitors.Count > 3 ? monitors[3].StatusReport : ""; }
        }

        // LIGHT FOUR

        public Visibility Visibility4
        {
            get { return CurrentVisibility(4); }
        }

        public string Name4
        {
            get { return monitors.Count > 4 ? monitors[4].StatusName : "unknown"; }
        }

        public Lorlerix.API.ErrorLevelMode Status4
        {
            get { return monitors.Count > 4 ? monitors[4].ErrorLevel : Lorlerix.API.ErrorLevelMode.Unknown; }
        }

        public Visibility TextStatusVisibility4
        {
            get { return CurrentTextStatusVisibility(4); }
        }

        public string Summary4
        {
            get { return monitors.Count > 4 ? monitors[4].StatusReport : ""; }
        }

        // LIGHT FIVE

        public Visibility Visibility5
        {
            get { return CurrentVisibility(5); }
        }

        public string Name5
        {
            get { return monitors.Count > 5 ? monitors[5].StatusName : "unknown"; }
        }

        public Lorlerix.API.ErrorLevelMode Status5
        {
            get { return monitors.Count > 5 ? monitors[5].ErrorLevel : Lorlerix.API.ErrorLevelMode.Unknown; }
        }

        public Visibility TextStatusVisibility5
        {
            get { return CurrentTextStatusVisibility(5); }
        }

        public string Summary5
        {
            get { return monitors.Count > 5 ? monitors[5].StatusReport : ""; }
        }

        // LIGHT SIX

        public Visibility Visibility6
        {
            get { return CurrentVisibility(6); }
        }

        public string Name6
        {
            get { return monitors.Count > 6 ? monitors[6].StatusName : "unknown"; }
        }

        public Lorlerix.API.ErrorLevelMode Status6
        {
            get { return monitors.Count > 6 ? monitors[6].ErrorLevel : Lorlerix.API.ErrorLevelMode.Unknown; }
        }

        public Visibility TextStatusVisibility6
        {
            get { return CurrentTextStatusVisibility(6); }
        }

        public string Summary6
        {
            get { return monitors.Count > 6 ? monitors[6].StatusReport : ""; }
        }

        /// <summary>
        /// Example: with three monitors, slot 4 is collapsed. Slot 1 holding a disabled monitor is
        /// collapsed unless ShowDisabledMonitors is true.
        /// </summary>
        private Visibility CurrentVisibility(int index)
        {
            if (monitors.Count <= index)
            {
                return Visibility.Collapsed;
            }

            Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor = monitors[index];

            if (!showDisabled && !monitor.Enabled)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        private Visibility CurrentTextStatusVisibility(int index)
        {
            if (monitors.Count <= index)
            {
                return Visibility.Collapsed;
            }

            Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor = monitors[index];

            // No entry means no override, so the text status is shown by default.
            if (!detailedStatusDisplay.ContainsKey(monitor))
            {
                return Visibility.Visible;
            }

            if (!detailedStatusDisplay[monitor])
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;

        }

        private void OnRefresh(object sender, EventArgs empty)
        {
            // Raises notices for every index below the list count, for example Status0 and
            // Summary0 through Status2 and Summary2 for three monitors. A monitor past index 6 has
            // no property of that name here.
            for (int j = 0; j < monitors.Count; j++)
            {
                string suffix = "" + j;
                RaisePropertyChanged("Status" + suffix);
                RaisePropertyChanged("Summary" + suffix);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
