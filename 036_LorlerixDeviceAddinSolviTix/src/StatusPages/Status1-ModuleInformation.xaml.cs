/*
 * Shows module information and the current operating mode of the correction device. The
 * module-information view gets the device once, in the constructor. OperatingMode reads the device
 * on every get. While the control is loaded, the device's OperatingModeChanged event raises
 * PropertyChanged for OperatingMode so bindings read it again.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using System.ComponentModel;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SolviTix.StatusPages
{
    /// <summary>
    /// Interaction logic for Status1-ModuleInformation.xaml
    /// </summary>
    public partial class Status1ModuleInformation : UserControl, INotifyPropertyChanged
    {
        private ICorrectionDevice norvevo = AddInUI.Instance.Norvevo;

        public Status1ModuleInformation()
        {
            InitializeComponent();
            // With the control as its own data context, bindings to OperatingMode resolve to the
            // property below.
            this.DataContext = this;
            // Same device as the norvevo field; the module-information view reads from it directly.
            this.moduleInfo.ModuleInfo = AddInUI.Instance.Norvevo;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The subscription lasts only from Loaded to Unloaded.
            norvevo.OperatingModeChanged += new Lorlerix.API.DataUpdateHandler(norvevo_OperatingModeChanged);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            norvevo.OperatingModeChanged -= new Lorlerix.API.DataUpdateHandler(norvevo_OperatingModeChanged);
        }

        public string OperatingMode
        {
            get
            {
                // No value is cached, so each get returns whatever the device reports at that
                // moment.
                return norvevo.OperatingMode;
            }
        }

        private void norvevo_OperatingModeChanged()
        {
            RaisePropertyChanged("OperatingMode");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same handler list.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
