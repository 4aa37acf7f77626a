/*
 * Binds an IP address editor to the address field of the shared network setup. It shows the stored
 * address on load, then writes each edit back and has the model raise CanMoveToNextPage.
 */
using System.Windows.Controls;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Interaction logic for IPAddressPageView.xaml
    /// </summary>
    public partial class IPAddressPageView : UserControl
    {
        IPAddressPageViewModel model = null;
        public IPAddressPageView()
        {
            InitializeComponent();
            ipAddressEdit.IPAddressChanged += ipAddressEdit_IPAddressChanged;
        }

        void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The change handler uses model, so DataContext must be an IPAddressPageViewModel by
            // the time the control loads.
            model = this.DataContext as IPAddressPageViewModel;
            ipAddressEdit.Title = "IP Address:";
            ipAddressEdit.IPAddress = model.NetworkSetup.IPAddress;
        }

        void ipAddressEdit_IPAddressChanged(object sender, System.EventArgs e)
        {
            model.NetworkSetup.IPAddress = ipAddressEdit.IPAddress;
            model.RefreshDetails();
        }

    }
}
