/*
 * Hosts the network configuration wizard as a dialog whose DataContext is its view model. The view
 * model receives a page index built from the navigator's current index plus '.16', and raises
 * RequestClose when it finishes. The handler turns a present NetworkSetup into DialogResult true
 * and an absent one into false. Callers read Result after ShowDialog returns to get the chosen
 * setup.
 */
namespace Lorlerix.Device.LD6
{
    using System;
    using System.Windows;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Device.LD6.ViewModel;

    /// <summary>
    /// Interaction logic for NetworkConfigWizardDialog.xaml
    /// </summary>
    public partial class NetworkConfigWizardDialog : StaticLD6LCDWindow
    {
        private NetworkConfigWizardViewModel networkConfigWizardViewModel;

        public NetworkConfigWizardDialog()
        {
            this.InitializeComponent();
            networkConfigWizardViewModel =
                new NetworkConfigWizardViewModel(DeviceWindow.Navigator.CurrentIndex + "." + 16);
            // Subscribed in the constructor so that a close request from the view model ends the
            // dialog.
            networkConfigWizardViewModel.RequestClose += this.OnViewModelRequestClose;
            this.DataContext = this.networkConfigWizardViewModel;
        }

        public NetworkConfigSetup Result
        {
            get { return networkConfigWizardViewModel.NetworkSetup; }
        }

        private void OnViewModelRequestClose(object sender, EventArgs e)
        {
            // A close with no setup result ends the dialog as cancelled; when a result exists,
            // the dialog ends as accepted.
            if (this.Result == null)
            {
                DialogResult = false;
                return;
            }

            DialogResult = true;
        }

        public NetworkConfigWizardViewModel NetworkConfigWizardViewModel
        {
            get
            {
                return networkConfigWizardViewModel;
            }
        }
    }
}
