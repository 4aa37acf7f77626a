/*
 * Shows device controls for antenna bias, reboot and factory reset, with the page itself as the
 * data context. Toggling the antenna bias records the current bias in the shared
 * AddInUI.Instance.OldBias, which makes AntennaBias read "updating", and then asks the module for
 * the opposite value. A UI timer started on load polls every two seconds. Once the module reports
 * a bias different from the recorded one, it clears OldBias and raises PropertyChanged so the
 * binding shows on or off. Reboot and factory reset each run only after a confirmation dialog
 * returns true.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.AddInViews;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.Utils;

namespace Lorlerix.DeviceAddin.HemisphereSBX4
{
	/// <summary>
	/// Interaction logic for MainPage.xaml
	/// </summary>
    public partial class MainPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// This is taken from the add-in in Page_Loaded, and the reboot and reset handlers use it,
        /// so they rely on the page having loaded.
        /// </summary>
        private IDeviceModuleControl moduleControl;

        public MainPage()
        {
            InitializeComponent();
        }

        public string AntennaBias
        {
            get { 
                // Any non-null OldBias means a toggle is still pending, whatever the module
                // currently reports.
                return (AddInUI.Instance.OldBias != null) ? "updating" :
                    (!AddInUI.Instance.ModuleControl.IsAntennaBiasSet) ? "off" : "on"; }
        }

        public void OnAntennaStatusTick(object sender, EventArgs args)
        {
            bool? updateBias = AddInUI.Instance.OldBias;
            if (updateBias == null)
            {
                return;
            }

            try
            {
                // For example, if the bias was on, OldBias is true, and the page keeps showing
                // "updating" while the module still reports true. The first tick that reads false
                // clears it and shows "off".
                if (AddInUI.Instance.ModuleControl.IsAntennaBiasSet != updateBias.GetValueOrDefault() || !updateBias.HasValue)
                {
                    AddInUI.Instance.OldBias = null;
                    this.RaisePropertyChanged("AntennaBias");
                }
            }
            catch (Exception ex)
            {
                // On failure OldBias stays set, so the next tick checks again.
                AddInUI.LogEvent("Caught exception", ex.Message, API.Logging.EventType.Debug);
            }
        }

        private void AntennaBias_Click(object sender, RoutedEventArgs e)
        {
            AddInUI.Instance.OldBias = new bool?(AddInUI.Instance.ModuleControl.IsAntennaBiasSet);
            this.RaisePropertyChanged("AntennaBias");
            bool? updateBias = AddInUI.Instance.OldBias;
            // OldBias was just set, so this passes the inverse of the bias read a line earlier.
            AddInUI.Instance.ModuleControl.SetAntennaBias(!updateBias.GetValueOrDefault() && updateBias.HasValue);
        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            DialogPage page = new DialogPage();
            page.ShowDialog();
            bool? result = page.DialogResult;
            if ((result.GetValueOrDefault() == true) && result.HasValue)
            {
                moduleControl.PerformReset();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            DialogPage page = new DialogPage();
            page.ShowDialog();
            bool? result = page.DialogResult;
            if ((result.GetValueOrDefault() == true) && result.HasValue)
            {
                ICommissioningMonitor monitor = DeviceWindow.Find(this).AddIn.PrepareCommissioner();
                moduleControl.PerformFactoryReset(monitor);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            moduleControl = DeviceWindow.Find(this).AddIn.ModuleControl;
            this.DataContainer.DataContext = this;
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2.0), new EventHandler(this.OnAntennaStatusTick));
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removal matches the handler added on load because delegates with the same target and
            // method are equal.
            IXMETRA.Timer.UI.Remove(new EventHandler(this.OnAntennaStatusTick));
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
