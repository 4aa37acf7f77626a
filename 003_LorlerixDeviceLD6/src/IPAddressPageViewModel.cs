/*
 * Wizard page model for the address step, whose title and validation depend on the mode already
 * written into the shared setup.
 */
using System.Net;
using static Lorlerix.LD6.Infrastructure.Settings;

namespace Lorlerix.Device.LD6 
{
    public class IPAddressPageViewModel : NetworkConfigWizardPageViewModelBase
    {
        public IPAddressPageViewModel(NetworkConfigSetup setup, string pageIndex)
            : base(setup, pageIndex)
        {
        }
        public override string PageDisplayName
        {
            // In DHCP mode this address is later applied as the DHCP alternate configuration,
            // hence the fallback title.
            get { return NetworkSetup.Mode == "DHCP" ? "Set Fallback Address" : "Set IP Address"; }
        }

        public override void GetNetworkSettings()
        {
        }
        public override bool SettingsAreValid()
        {
            IPAddress value;
            if (!IPAddress.TryParse(NetworkSetup.IPAddress, out value))
                return false;
            // A DHCP fallback address only has to parse, while a static address must also differ
            // from the address stored for the other LAN.
            if (NetworkSetup.Mode == "DHCP")
                return true;
            var differs_from_other_lan = true;
            if (NetworkSetup.LanName == "LAN1")
                differs_from_other_lan = (value.ToString() != App.LAN2_IPAddress);
            else
                differs_from_other_lan = (value.ToString() != App.LAN1_IPAddress);
            return differs_from_other_lan;
        }

        public override void SetSelectedItem()
        {
        }

        public void RefreshDetails()
        {
            OnPropertyChanged("CanMoveToNextPage");
        }
    }
}
