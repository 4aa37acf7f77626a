/*
 * Wizard page model for the gateway step: it only checks that NetworkSetup.GatewayAddress parses
 * as an IP address, and raises CanMoveToNextPage after edits.
 */
using System.Net;

namespace Lorlerix.Device.LD6
{
    public class GatewayPageViewModel : NetworkConfigWizardPageViewModelBase
    {
        public GatewayPageViewModel(NetworkConfigSetup setup, string pageIndex)
            : base(setup, pageIndex)
        {
        }

        public override string PageDisplayName
        {
            get { return "Set Gateway Address"; }
        }

        public override void GetNetworkSettings()
        {
        }
        public override bool SettingsAreValid()
        {
            IPAddress value;
            // A null or empty gateway fails TryParse, so the page stays invalid until some address
            // text is entered.
            return IPAddress.TryParse(NetworkSetup.GatewayAddress, out value);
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
