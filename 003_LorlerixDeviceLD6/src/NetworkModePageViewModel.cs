/*
 * Wizard page model for choosing Static or DHCP. SetSelectedItem fills a text wheel with the two
 * modes and preselects the mode already in the shared setup. GetNetworkSettings writes the wheel's
 * selection back into NetworkSetup.Mode. Validation always passes because the wheel offers only
 * those two values.
 */
using System;
using System.Collections.ObjectModel;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.Settings;

namespace Lorlerix.Device.LD6 {
    using System;
    public class NetworkModePageViewModel : NetworkConfigWizardPageViewModelBase
    {
        LD6LCDTextWheel availableModes = new LD6LCDTextWheel();
        public NetworkModePageViewModel(NetworkConfigSetup setup, string pageIndex)
            : base(setup, pageIndex)
        {
        }

        public LD6LCDTextWheel AvailableModes
        {
            get { return availableModes; }
            set { availableModes = value; }
        }

        public override string PageDisplayName
        {
            get { return "Set Mode"; }
        }

        public override void GetNetworkSettings()
        {
            try
            {
                // Only the item name is stored, so later steps compare Mode against the literal
                // text DHCP.
                NetworkSetup.Mode = availableModes.SelectedItem.Name;
            }
            catch (Exception Ex)
            {
                AddInUI.LogEvent("Caught Exception", Ex.ToString(), EventType.Error);
            }
            
            
        }

        public override bool SettingsAreValid()
        {
            return true;
        }

        public override void SetSelectedItem()
        {
            try
            {
                // The list is rebuilt on each call, so the preselection follows whatever Mode the
                // LAN page wrote just before.
                ObservableCollection<TextWheelItem> modes = new ObservableCollection<TextWheelItem>();
                modes.Add(new TextWheelItem("Static"));
                modes.Add(new TextWheelItem("DHCP"));
                // The wizard calls this before making the page current, so the wheel already shows
                // the derived mode when the page appears.
                availableModes.loadList(modes, NetworkSetup.Mode);
            }
            catch (Exception Ex)
            {
                AddInUI.LogEvent("Caught Exception", Ex.ToString(), EventType.Error);
            }
        }

        public void RefreshDetails()
        {
            // Raises IsOnLastPage, which the wizard relays as its own property.
            OnPropertyChanged("IsOnLastPage");
        }
    }
}
