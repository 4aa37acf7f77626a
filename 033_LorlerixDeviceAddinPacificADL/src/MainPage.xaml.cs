namespace Lorlerix.DeviceAddin.PacificADL
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Lorlerix.API;
    using Lorlerix.API.Logging;
    using Lorlerix.API.Tools;
    using Lorlerix.Device.Generic.UI;
    using IXMETRA;
    
    /// <summary>
    /// Main window page for the LD6 LCD window
    /// </summary>
    public partial class MainPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Event fired when a local property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Antenna status: "on", "off", or "updating"
        /// </summary>
        public string AntennaBias
        {
            get
            {
                // OldBias holds the value from before a requested switch; while it is set the
                // switch is still in progress.
                if (AddInUI.Instance.OldBias.HasValue)
                    return "updating";
                else
                    return (AddInUI.Instance.ModuleControl.IsAntennaBiasSet ? "on" : "off");
            }
        }

        /// <summary>
        /// Ticks at set times, to detect changes in state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnAntennaStatusTick(object sender, EventArgs args)
        {
            // Polled every 2 seconds while the page is loaded; it does nothing unless a bias
            // switch is pending.
            if (AddInUI.Instance.OldBias != null)
                try
                {
                    // Once the read value differs from the saved one the switch has completed, so
                    // the pending state is cleared.
                    if (AddInUI.Instance.ModuleControl.IsAntennaBiasSet != AddInUI.Instance.OldBias)
                    {
                        AddInUI.Instance.OldBias = null;
                        RaisePropertyChanged("AntennaBias");
                    }
                }
                catch (Exception e)
                {
                    // Read failures are logged and the pending state is kept, so the next tick
                    // tries again.
                    AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
                }
        }

        /// <summary>
        /// antenna bias switch click event handler
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">The event arguments</param>
        private void AntennaBias_Click(object sender, RoutedEventArgs e)
        {
            // The prior value is saved before the request so the display shows "updating" until
            // the device reports the new state.
            AddInUI.Instance.OldBias = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
            RaisePropertyChanged("AntennaBias");
            // Requests the opposite of the value saved above, which toggles the bias.
            AddInUI.Instance.ModuleControl.SetAntennaBias(!AddInUI.Instance.OldBias.Value);
        }

        /// <summary>
        /// reboot button click event handler
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">The event arguments</param>
        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dlg = new DialogPage();
            dlg.ShowDialog();
            // Only an explicit confirmation reboots; a closed or cancelled dialog does nothing.
            if ((dlg.DialogResult == true) && (dlg.DialogResult != null))
                AddInUI.Instance.ModuleControl.PerformReset();
        }

        /// <summary>
        /// Reset button click handler
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">The event arguments</param>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dlg = new DialogPage();
            dlg.ShowDialog();
            // The factory reset reports progress through the commissioner prepared here.
            if ((dlg.DialogResult == true) && (dlg.DialogResult != null))
                AddInUI.Instance.ModuleControl.PerformFactoryReset((ICommissioningMonitor)AddInUI.Instance.PrepareCommissioner());
        }
        /// <summary>
        /// Page loaded event handler
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">The event arguments</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the antenna bias poll; it has to be removed on unload to stop ticks on a page
            // that is gone.
            Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnAntennaStatusTick);
        }

        /// <summary>
        /// Page unloaded event handler
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">The event arguments</param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.Remove(OnAntennaStatusTick);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
