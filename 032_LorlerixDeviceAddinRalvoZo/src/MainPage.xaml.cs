/*
 * Provides the main device controls: antenna bias toggling, plus reboot and factory reset, each
 * gated by a confirmation dialog. The page is its own binding source and exposes AntennaBias as
 * text, notifying bindings through INotifyPropertyChanged. A toggle records the current bias in
 * AddInUI.Instance.OldBias before sending the inverted value, and while OldBias has a value the
 * property reads "updating". A two-second UI timer, started on Loaded and removed on Unloaded,
 * polls the module and clears OldBias once the reported bias differs from it.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Timer = IXMETRA.Timer;

using Lorlerix.Device.AddInAPIs;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        public string AntennaBias
        {
            get
            {
                if (AddInUI.Instance.OldBias.HasValue)
                    return "updating";
                else
                {
                    if (AddInUI.Instance.ModuleControl.IsAntennaBiasSet)
                        return "on";
                    else
                        return "off";
                }

            }
        }

        /// <summary>
        /// For example, with OldBias true and the module now reporting false, the switch has taken
        /// effect, so OldBias is cleared and bindings re-read AntennaBias. If they still match,
        /// nothing changes and the next tick checks again. Errors from the module are logged, not
        /// thrown.
        /// </summary>
        public void OnAntennaStatusTick(Object sender, EventArgs args)
        {
            if (AddInUI.Instance.OldBias.HasValue)
            {
                try
                {
                    if (AddInUI.Instance.ModuleControl.IsAntennaBiasSet != AddInUI.Instance.OldBias)
                    {
                        AddInUI.Instance.OldBias = null;
                        RaisePropertyChanged("AntennaBias");
                    }
                }
                catch (Exception ex)
                {
                    AddInUI.LogEvent("Caught exception", ex.Message, API.Logging.EventType.Error);
                }
            }
        }

#region "Events"
        private const string startMainModeMessage = "For Maintenance Mode an External COM port needs to be configured for GNSS Config.\r\n\r\nAre you Sure?";
        private const string startLD6ModeMessage = "Are you Sure?";
        

        private void AntennaBias_Click(object sender, RoutedEventArgs e)
        {


            // Recording before notifying makes the binding show "updating" straight away.
            AddInUI.Instance.OldBias = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
            RaisePropertyChanged("AntennaBias");

            // OldBias was just set, so HasValue is true and the value sent is the inverse of the
            // old bias.
            AddInUI.Instance.ModuleControl.SetAntennaBias( (AddInUI.Instance.OldBias.HasValue ? !AddInUI.Instance.OldBias.Value : false));

        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dlg = new DialogPage();
            dlg.ShowDialog();

            // DialogResult is a nullable bool, so closing the dialog without confirming gives
            // false or null and no reset is sent.
            if (dlg.DialogResult == true)
            {
                AddInUI.Instance.ModuleControl.PerformReset();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dlg = new DialogPage();
            dlg.ShowDialog();

            if (dlg.DialogResult == true)
            {
                AddInUI.Instance.ModuleControl.PerformFactoryReset(AddInUI.Instance.PrepareCommissioner());
            }
        }
#endregion

        public MainPage()
        {
            this.InitializeComponent();
            DataContainer.DataContext = this;
        }

#region "INotifyPropertyChanged members"
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    #endregion
#region "Helper methods"
        /// <summary>
        /// Returns true only when the dialog result is explicitly true, while null or false yield
        /// false.
        /// </summary>
        private bool ShowMessageDialog(string title, string message)
        {
            bool retval = false;
            DialogPage dlg = new DialogPage(title, message);

            bool? dlgresult = dlg.ShowDialog();

            if ((dlgresult.HasValue) && (dlgresult.Value == true))
                retval = true;

            return retval;
        }

        private void ShowOkDialog(string title, string message)
        {
            DialogPage dlg = new DialogPage(title, message);
            // Shown modeless, so the caller continues without waiting for it to close.
            dlg.Show();
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.Remove(OnAntennaStatusTick);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnAntennaStatusTick);
        }
#endregion
    }
}
