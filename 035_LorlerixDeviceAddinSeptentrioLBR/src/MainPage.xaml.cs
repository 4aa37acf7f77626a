/*
 * Shows and toggles a receiver's antenna bias, and offers reboot and factory-reset buttons that
 * each ask for confirmation first. Clicking the bias button stores the current state in the shared
 * AddInUI.Instance.OldBias, which makes AntennaBias read "updating", and requests the opposite
 * state. While the page is loaded, a two-second UI timer polls the module. Once the reading
 * differs from OldBias, the timer clears OldBias and raises PropertyChanged so the bound view
 * shows on or off again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        public MainPage()
        {
            this.InitializeComponent();
            this.DataContainer.DataContext = this;
        }



        public string AntennaBias
        {
            get
            {
                if (AddInUI.Instance.OldBias != null)
                    return "updating";
                else
                    return AddInUI.Instance.ModuleControl.IsAntennaBiasSet ? "on" : "off";
            }
        }

        public void OnAntennaStatusTick(object sender, EventArgs args)
        {
            // Nothing is pending, so the tick skips reading the module.
            if (AddInUI.Instance.OldBias == null)
                return;

            try
            {
                bool isSet = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
                // Example: bias was on, so OldBias is true; the first tick that reads false ends
                // the pending state.
                if (isSet != AddInUI.Instance.OldBias)
                {
                    AddInUI.Instance.OldBias = null;
                    RaisePropertyChanged("AntennaBias");
                }
            }
            catch (Exception ex)
            {
                // OldBias stays set here, so the next tick tries again.
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }

        private void AntennaBias_Click(object sender, RoutedEventArgs e)
        {
            AddInUI.Instance.OldBias = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
            RaisePropertyChanged("AntennaBias");
            // OldBias was just assigned from a bool, so the fallback is not reached and the
            // opposite of the current state is requested.
            AddInUI.Instance.ModuleControl.SetAntennaBias(!AddInUI.Instance.OldBias ?? false);
        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            var onscreen = new DialogPage();
            onscreen.ShowDialog();
            // A dialog closed without a result yields null, which counts as cancel.
            if (onscreen.DialogResult ?? false)
                AddInUI.Instance.ModuleControl.PerformReset();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            var onscreen = new DialogPage();
            onscreen.ShowDialog();
            if (onscreen.DialogResult ?? false)
                AddInUI.Instance.ModuleControl.PerformFactoryReset(AddInUI.Instance.PrepareCommissioner());
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2.0), OnAntennaStatusTick);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregistering stops the timer from polling for a page that is no longer shown.
            IXMETRA.Timer.UI.Remove(OnAntennaStatusTick);
        }

        /// <summary>
        /// INotifyPropertyChanged Implementation
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
