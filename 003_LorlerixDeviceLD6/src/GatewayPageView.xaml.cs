/*
 * Binds an IP address editor to the gateway field of the shared network setup. On load it takes
 * the page model from DataContext and shows the stored gateway. Each edit is written back, and the
 * model is asked to re-check whether Next is allowed.
 */
using System.Windows.Controls;
using Lorlerix.APISupport;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Interaction logic for GatewayPageView.xaml
    /// </summary>
    public partial class GatewayPageView : UserControl
    {
        GatewayPageViewModel model = null;
        public GatewayPageView()
        {
            InitializeComponent();
            ipAddressEdit.IPAddressChanged += ipAddressEdit_IPAddressChanged;
        }

        void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The change handler uses model, so DataContext must already hold a
            // GatewayPageViewModel when the control loads.
            model = this.DataContext as GatewayPageViewModel;
            ipAddressEdit.Title = "Gateway:";
            ipAddressEdit.IPAddress = model.NetworkSetup.GatewayAddress;
        }

        void ipAddressEdit_IPAddressChanged(object sender, System.EventArgs e)
        {
            model.NetworkSetup.GatewayAddress = ipAddressEdit.IPAddress;
            model.RefreshDetails();
        }
    }
}
