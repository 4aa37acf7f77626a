using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static IXMETRA.Timer;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    public partial class MainPage : Page, INotifyPropertyChanged
    {
        public MainPage()
        {
            InitializeComponent();
            DataContainer.DataContext = this;
        }

        public string AntennaBias
        {
            // Shows "updating" while a change is pending, so the screen never claims a state the
            // receiver has not confirmed.
            get 
            {
                // If OldBias is not null then we have received a click response. So must show an indeterminate state until we can set it
                if (AddInUI.Instance.OldBias != null)
                {
                    return "updating";
                }

                return (AddInUI.Instance.ModuleControl.IsAntennaBiasSet) ? "on" : "off"; 
            }
        }


        /// <summary>
        /// Polls every 2 s while OldBias is set, because the receiver applies a bias change with a
        /// delay.
        /// </summary>
        public void OnAntennaStatusTick(object sender, EventArgs args)
        {
            // If an antenna bias has been set then we need to monitor the status until that gets changed //
            if (AddInUI.Instance.OldBias == null)
            {
                return;
            }

            try
            {
                // If the bias has changed then update
                if (AddInUI.Instance.ModuleControl.IsAntennaBiasSet != AddInUI.Instance.OldBias)
                {
                    AddInUI.Instance.OldBias = null;
                    this.RaisePropertyChanged("AntennaBias");
                }
            }
            catch (Exception exc)
            {
                AddInUI.LogEvent("Caught exception", exc.Message, EventType.Error);
            }
        }

        private void AntennaBias_Click(object sender, RoutedEventArgs e)
        {
            // Save old value and then determine text to whow until we have a new value
            AddInUI.Instance.OldBias = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
            this.RaisePropertyChanged("AntennaBias");

            // Requests the inverse of the saved value, for example a saved true sends false.
            AddInUI.Instance.ModuleControl.SetAntennaBias(AddInUI.Instance.OldBias == false);
        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new DialogPage();
            dialog.ShowDialog();

            // DialogResult is a nullable bool; only an explicit confirmation counts, and a closed
            // dialog does nothing.
            if (dialog.DialogResult == true)
                AddInUI.Instance.ModuleControl.PerformReset();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new DialogPage();
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
                    AddInUI.Instance.ModuleControl.PerformFactoryReset(AddInUI.Instance.PrepareCommissioner());
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer is registered on each load and removed on unload, so the handler runs only
            // while the page is shown.
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnAntennaStatusTick);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(OnAntennaStatusTick);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        
    }
}
