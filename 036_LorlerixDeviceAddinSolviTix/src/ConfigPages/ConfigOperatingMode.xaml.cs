/*
 * Sets up the operating-mode page. The mode viewer is bound to the shared device config and given
 * a list of mode names that depends on the application's mode setting. It is also told the
 * navigator's current index, and the page serves as its own data context.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.LD6.Infrastructure;
using System.ComponentModel;
using Lorlerix.API;

namespace Lorlerix.DeviceAddin.SolviTix.ConfigPages
{
    /// <summary>
    /// Interaction logic for ConfigOperatingMode.xaml
    /// </summary>
    public partial class ConfigOperatingMode : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this already holds
        /// AddInUI.Instance.Norvevo when modeViewer.Device is assigned.
        /// </summary>
        private ICorrectionDeviceConfig norvevo = AddInUI.Instance.Norvevo;

        public ConfigOperatingMode()
        {
            InitializeComponent();

            modeViewer.Device = norvevo;

            this.DataContext = this;

            var modes = new List<string>();
            modes.Add("MF MANUAL");
            // Order is kept: with the setting equal to MFCORRISDOCEANWAYSAUTO the list is MF
            // MANUAL, MF AUTODIST, HF, and otherwise only MF MANUAL and HF.
            if (Settings.App.Mode == LD6Mode.MFCORRISDOCEANWAYSAUTO)
            {
                modes.Add("MF AUTODIST");
            }
            modes.Add("HF");
            modeViewer.PossibleModes = modes;

            modeViewer.EditorPageIndex = DeviceWindow.Navigator.CurrentIndex;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }    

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
