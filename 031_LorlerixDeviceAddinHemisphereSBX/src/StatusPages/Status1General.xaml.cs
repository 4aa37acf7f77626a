/*
 * Shows the Hemisphere correction device's module information and live operating mode. On load,
 * the page takes the device from its parent window's add-in and subscribes to mode changes. It
 * also becomes its own DataContext, so bindings to OperatingMode refresh through PropertyChanged
 * until unload removes the subscription.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.Generic.UI;
using System.ComponentModel;

namespace Lorlerix.DeviceAddin.HemisphereSBX4.StatusPages
{
    public partial class Status1General : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until Page_Loaded assigns it, so OperatingMode can only be read after load.
        /// </summary>
        ICorrectionDevice hemiSBX;

        public Status1General()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Add event handlers
            AddInUI parentUI = DeviceWindow.Find(this).AddIn;
            hemiSBX = parentUI.Hemisphere;
            // The cast throws InvalidCastException if the device does not also implement
            // IModuleInformation.
            moduleInfo.ModuleInfo = (IModuleInformation)hemiSBX;
            hemiSBX.OperatingModeChanged += new DataUpdateHandler(Instance_OperatingModeChanged);
            DataContext = this;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Remove handlers
            hemiSBX.OperatingModeChanged -= new DataUpdateHandler(Instance_OperatingModeChanged);
        }

        #region Datasource

        public string OperatingMode
        {
            get { return hemiSBX.OperatingMode; }
        }

        /// <summary>
        /// Forwards the device's event so WPF rereads the OperatingMode getter.
        /// </summary>
        void Instance_OperatingModeChanged()
        {
            RaisePropertyChanged("OperatingMode");
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string propertyName)
        {
            // Null when nothing is bound yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
