/*
 * Main page of the add-in, showing antenna-bias state and offering reboot and factory reset. A
 * toggle stores the current state in AddInUI.Instance.OldBias, and while that holds a value the
 * status reads "updating". A two-second UI timer, active only between Loaded and Unloaded, polls
 * the module until the state differs, then clears OldBias and notifies bindings. Each reset runs
 * only after a confirmation dialog.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SolviTix
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage :Page, INotifyPropertyChanged
    {
        public MainPage()
        {
            InitializeComponent();
        }

         
        /// <summary>
        /// Computed on every read, so bindings refresh only when AntennaBias change notifications
        /// are raised.
        /// </summary>
        public string AntennaBias
        {
            get
            {
                if (AddInUI.Instance.OldBias != null)
                {
                    return "updating";
                }
                else if (!AddInUI.Instance.ModuleControl.IsAntennaBiasSet)
                {
                    return "off";
                }
                else
                {
                    return "on";
                }
            }
        }
       
        public void OnAntennaStatusTick(object sender, EventArgs args)
        {
            if (AddInUI.Instance.OldBias == null)
                return;
            try
            {
                // If reading the module throws, the error is logged and OldBias stays set, so the
                // next tick tries again and the page keeps showing "updating".
                if (AddInUI.Instance.ModuleControl.IsAntennaBiasSet != AddInUI.Instance.OldBias)
                {
                    AddInUI.Instance.OldBias = null;
                    RaisePropertyChanged("AntennaBias");
                }
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.Message, Lorlerix.API.Logging.EventType.Error);
            }
        }

        private void AntennaBias_Click(object sender, RoutedEventArgs e)
        {
            // OldBias must be set before notifying so the getter already returns "updating", and
            // the requested state is the opposite of the recorded one. Example: bias is on, so
            // OldBias becomes true and SetAntennaBias(false) is sent.
            AddInUI.Instance.OldBias = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
            RaisePropertyChanged("AntennaBias");
            AddInUI.Instance.ModuleControl.SetAntennaBias(AddInUI.Instance.OldBias == false);
        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            DialogPage page = new Lorlerix.Device.Generic.UI.DialogPage();
            page.ShowDialog();
            // Only an explicit true triggers the reset, and false or null leaves the module alone.
            if (page.DialogResult == true)
            {
                AddInUI.Instance.ModuleControl.PerformReset();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            DialogPage page = new DialogPage();
            page.ShowDialog();
            if (page.DialogResult == true)
            {
                AddInUI.Instance.ModuleControl.PerformFactoryReset(null);

            }
        }

        #region Loading Events.
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnAntennaStatusTick);

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler here stops polling once the page leaves the frame.
            IXMETRA.Timer.UI.Remove(OnAntennaStatusTick);
        }  

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
