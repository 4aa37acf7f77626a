/*
 * Binds an IP address editor, set up for subnet masks, to the mask field of the shared network
 * setup. It shows the stored mask on load, then writes each edit back and has the model raise
 * CanMoveToNextPage.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.APISupport;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Interaction logic for SubnetMaskPageView.xaml
    /// </summary>
    public partial class SubnetMaskPageView : UserControl
    {
        SubnetMaskPageViewModel model = null;
        public SubnetMaskPageView()
        {
            InitializeComponent();
            // The editor is switched into its subnet mask form in the constructor, before
            // UserControl_Loaded assigns the stored mask.
            ipAddressEdit.SetIsSubnetMask();
            ipAddressEdit.IPAddressChanged += ipAddressEdit_IPAddressChanged;
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The change handler uses model, so DataContext must be a SubnetMaskPageViewModel when
            // the control loads.
            model = this.DataContext as SubnetMaskPageViewModel;
            ipAddressEdit.Title = "Subnet Mask:";
            ipAddressEdit.IPAddress = model.NetworkSetup.SubnetMask;
        }

        void ipAddressEdit_IPAddressChanged(object sender, System.EventArgs e)
        {
            model.NetworkSetup.SubnetMask = ipAddressEdit.IPAddress;
            model.RefreshDetails();
        }
    }
}
