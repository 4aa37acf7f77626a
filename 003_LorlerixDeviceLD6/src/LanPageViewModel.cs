/*
 * Wizard page model for choosing a network adapter. When the page becomes current, it fills a text
 * wheel with each adapter that reports IPv4 properties, and the wheel selection drives the
 * displayed name, address and mode. RefreshDetails reads the selected adapter's first qualifying
 * IPv4 address and derives the mode from that address's origin. GetNetworkSettings then copies the
 * adapter name, MAC and the per-LAN values stored in App into the shared NetworkConfigSetup.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.Settings;

namespace Lorlerix.Device.LD6 
{
    public class LanPageViewModel : NetworkConfigWizardPageViewModelBase
    {
        /// <summary>
        /// Adapter taken from the wheel selection; it is assigned only in RefreshDetails.
        /// </summary>
        NetworkInterface active = null;
        /// <summary>
        /// Live IPv4 address of active, or null when none qualified; null makes IPAddress and Mode
        /// fall back to the values App stores for that adapter name.
        /// </summary>
        IPAddress activeAddress = null;
        LD6LCDTextWheel availableNetworks = new LD6LCDTextWheel();
        /// <summary>
        /// Static or DHCP after RefreshDetails has run; empty before that.
        /// </summary>
        string mode = "";
        public LanPageViewModel(NetworkConfigSetup setup, string pageIndex)
            : base(setup, pageIndex)
        {
            // Listens to its own notifications so the adapter list is rebuilt each time the wizard
            // makes this page current.
            PropertyChanged += LanPageViewModel_PropertyChanged;
        }

        public LD6LCDTextWheel AvailableNetworks
        {
            get { return availableNetworks; }
            set { availableNetworks = value; }
        }

        public override string PageDisplayName
        {
            get { return "Select Network"; }
        }

        public string NICName
        {
            // Requires the wheel to have a selected item.
            get { return availableNetworks.SelectedItem.Name; }
        }
        public string IPAddress
        {
            get 
            {
                // Returns empty before any adapter is selected, the stored App value when the
                // adapter has no qualifying address, and otherwise the live address text.
                if (active == null)
                    return "";

                if (activeAddress == null)
                    return App.GetLanValue(active.Name, "_IPAddress");
                
                return activeAddress.ToString();
            }
        }

        public string Mode
        {
            get 
            {
                // With no live address, the mode App stored for this adapter name is reported
                // instead of the derived one.
                if (activeAddress == null)
                    return App.GetLanValue(active.Name, "_Mode");

                return mode;
            }
        }
        
        /// <summary>
        /// The wizard calls this when leaving the page and on each read of its IsOnLastPage, so the
        /// shared setup is refreshed from the current wheel selection each time.
        /// </summary>
        public override void GetNetworkSettings()
        {
            try
            {
                RefreshDetails();
                if (active != null)
                {
                    NetworkSetup.LanName = active.Name;
                    // The wizard later uses this MAC to target SetDHCP and SetIP on the right
                    // adapter.
                    NetworkSetup.MACAddress = active.GetPhysicalAddress().ToMAC();
                    // Address, gateway and mask come from the values stored per LAN name, which
                    // the wizard writes with SetLanValue on finish, not from the live adapter.
                    NetworkSetup.IPAddress = App.GetLanValue(active.Name, "_IPAddress");
                    NetworkSetup.GatewayAddress = App.GetLanValue(active.Name, "_GatewayAddress");
                    NetworkSetup.SubnetMask = App.GetLanValue(active.Name, "_SubnetMask");
                }
                else
                {
                    // Defaults used when no adapter is active; LanName, MAC and IPAddress keep
                    // their previous values.
                    NetworkSetup.SubnetMask = "255.255.255.0";
                    NetworkSetup.GatewayAddress = "192.168.2.1";
                }
                // Mode reflects the live address when one exists, so an adapter currently on DHCP
                // starts the mode page on DHCP whatever was stored.
                NetworkSetup.Mode = Mode;
            }
            catch (Exception Ex)
            {
                // Failures are logged, not rethrown, which can leave the setup partly updated.
                AddInUI.LogEvent("Caught Exception", Ex.ToString(), EventType.Error);
            }
        }
        public override bool SettingsAreValid()
        {
            return true;
        }
        public override void SetSelectedItem()
        {
        }
        public void RefreshDetails()
        {
            // The selected item's Value holds the NetworkInterface object that the list builder
            // attached to it.
            active = (NetworkInterface)availableNetworks.SelectedItem.Value;
            activeAddress = null;
            mode = "";
            // Takes the first IPv4 unicast address that is not IPv6 link-local, multicast or
            // site-local.
            for (int i = 0; i < active.GetIPProperties().UnicastAddresses.Count; i++)
            {
                UnicastIPAddressInformation unicastingaddress = active.GetIPProperties().UnicastAddresses[i];
                if (unicastingaddress.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    continue;
                if (active.GetIPProperties().GetIPv4Properties() == null)
                    continue;
                if (unicastingaddress.Address.IsIPv6LinkLocal)
                    continue;
                if (unicastingaddress.Address.IsIPv6Multicast)
                    continue;
                if (unicastingaddress.Address.IsIPv6SiteLocal)
                    continue;
                activeAddress = unicastingaddress.Address;
                // A DHCP-assigned address leaves mode empty, so it becomes DHCP below; any other
                // origin marks the adapter Static.
                if (unicastingaddress.SuffixOrigin == SuffixOrigin.OriginDhcp)
                    break;
                mode = "Static";
                break;
            }
            // Having no qualifying address at all also yields DHCP here.
            if (mode == "")
                mode = "DHCP";
            OnPropertyChanged("NICName");
            OnPropertyChanged("IPAddress");
            OnPropertyChanged("Mode");
        }
        string Gateway()
        {
            for (int i = 0; i < active.GetIPProperties().GatewayAddresses.Count; i++)
            {
                GatewayIPAddressInformation gateway = active.GetIPProperties().GatewayAddresses[i];
                if (active.GetIPProperties().GetIPv4Properties() == null)
                    continue;
                if (gateway.Address.IsIPv6LinkLocal)
                    continue;
                if (gateway.Address.IsIPv6Multicast)
                    continue;
                if (gateway.Address.IsIPv6SiteLocal)
                    continue;
                return gateway.Address.ToString();
            }
            return "";
        }
        string SubnetMask()
        {
            for (int i = 0; i < active.GetIPProperties().UnicastAddresses.Count; i++)
            {
                UnicastIPAddressInformation unicastingaddress = active.GetIPProperties().UnicastAddresses[i];
                if (active.GetIPProperties().GetIPv4Properties() == null)
                    continue;
                if (unicastingaddress.Address.IsIPv6LinkLocal)
                    continue;
                if (unicastingaddress.Address.IsIPv6Multicast)
                    continue;
                if (unicastingaddress.Address.IsIPv6SiteLocal)
                    continue;
                return unicastingaddress.IPv4Mask.ToString();
            }
            return "";
        }

        void LanPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the switch to being the current page rebuilds the list, so each visit sees
            // adapters that appeared or disappeared.
            if (e.PropertyName != "IsCurrentPage")
                return;
            if (!IsCurrentPage)
                return;
            try
            {
                ObservableCollection<TextWheelItem> networks = new ObservableCollection<TextWheelItem>();
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in nics)
                {
                    try
                    {
                        // Adapters whose properties throw NetworkInformationException are skipped
                        // by the inner catch instead of aborting the scan.
                        if (adapter.GetIPProperties() != null)
                        {
                            if (adapter.GetIPProperties().GetIPv4Properties() != null)
                            {
                                networks.Add(new TextWheelItem(adapter.Name, adapter));
                            }
                        }
                    }
                    catch (NetworkInformationException)
                    {
                        //Ignore Unsupported interfaces.
                    }
                }
                // Defaults to the first adapter but keeps the previous selection by name across
                // visits. With no IPv4 adapter, networks[0] throws and the outer catch logs it,
                // leaving the wheel as it was.
                string selectedName = networks[0].Name;
                if (availableNetworks.SelectedItem != null)
                    selectedName = availableNetworks.SelectedItem.Name;
                availableNetworks.loadList(networks, selectedName);
            }
            catch (Exception Ex)
            {
                AddInUI.LogEvent("Caught Exception", Ex.ToString(), EventType.Error);
            }
        }
    }
}
