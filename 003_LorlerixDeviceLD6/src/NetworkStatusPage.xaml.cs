/*
 * Shows the status of one network adapter, chosen from a wheel that lists each interface reporting
 * IPv4 properties. Selecting an adapter stores it in active. RefreshDetails then scans its unicast
 * addresses for the first IPv4 one, records the address, its origin and a derived mode, and raises
 * change notifications for the four bound properties. While the page is loaded, a 0.1-second UI
 * timer fetches the selected interface again by Id and refreshes the display. When no IPv4 address
 * is found, IPAddress and Mode use the values stored in the app settings for that adapter.
 */
namespace Lorlerix.Device.LD6
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Windows;
	using System.Windows.Controls;
	using Lorlerix.API.Logging;
	using Lorlerix.Device.Generic.UI;
	using Lorlerix.LD6.Infrastructure;
	using Lorlerix.Utils;

    /// <summary>
    /// Interaction logic for NetworkStatusPage.xaml
    /// </summary>
	public partial class NetworkStatusPage : StaticLD6LCDWindow, INotifyPropertyChanged
	{
		private const string cAuto = "auto";
		private const string cFallback = "fallback";
		private const string cStatic = "static";
		/// <summary>
		/// Holds 'Static' or 'DHCP', derived from origin in RefreshDetails.
		/// </summary>
		private string mode = "";
		/// <summary>
		/// One of cAuto, cFallback or cStatic; RefreshDetails does not clear it, so it keeps its
		/// previous value when no IPv4 address is found.
		/// </summary>
		private string origin = "";

		public NetworkStatusPage()
        {
            this.InitializeComponent();

            Initialise();

			// The page binds to itself, so RaisePropertyChanged updates the bound fields.
			this.DataContext = this;
        }

		public string PageHeader
		{
			get
			{
				// Builds the fixed text '0.16.1: Network Status'.
				return 0 + "." + 16 + "." + 1 + ": Network Status";
			}
		}

		public string NICName
		{ 
			get
			{
				// Appends the operational status when an adapter is active, e.g. 'Ethernet (Up)'.
				return this.networks.SelectedItem.Name + (this.active != null ? " (" + this.active.OperationalStatus.ToString() + ")" : "");
			}
		}
		public string IPAddress
		{
			get
			{
				if (this.active == null)
				{
					return "";
				}

                // Without a live IPv4 address, the stored address is shown and tagged by the
                // stored mode: 'DHCP' gives '<address> (fallback)', and any other mode gives
                // '(static)'.
                if (this.activeAddress == null)
                {
                    if (Mode == "DHCP")
                    {
                        return Settings.App.GetLanValue(active.Name, "_IPAddress") + " (fallback)";
                    }
                    else
                    {
                        return Settings.App.GetLanValue(active.Name, "_IPAddress") + " (static)";
                    }                    
                }
                else
                {
                    // Shows the live address with its detected origin, e.g. '<address> (auto)' for
                    // a DHCP lease.
                    return this.activeAddress.ToString() + " (" + this.origin + ")"; 
                }

			}
		}
		public string MACAddress
		{
			get
			{
				return this.active != null ? this.active.GetPhysicalAddress().ToMAC() : "";
			}
		}
		public string Mode
		{
			get
			{

                if (this.activeAddress == null)
                {
                    // Mode comes from the stored setting when no IPv4 address is live; otherwise
                    // it comes from the detected origin.
                    return Settings.App.GetLanValue(this.active.Name, "_Mode");
                }

				return this.mode;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private IPAddress activeAddress;
		private NetworkInterface active;

		private void Initialise()
        {
			ObservableCollection<TextWheelItem> itemList = new ObservableCollection<TextWheelItem>();

			// The value assigned to each item in the list is its NetworkInterface
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				
				try
				{
					// Only adapters that report IPv4 properties are listed; adapters that throw
					// NetworkInformationException are skipped.
					if (nic.GetIPProperties() != null && nic.GetIPProperties().GetIPv4Properties() != null)
					{
						itemList.Add(new TextWheelItem(nic.Name, nic));
					}
				}
				catch (NetworkInformationException)
				{
					// This adapter is not supported, so don't bother with it.
				}
			}

			this.networks.loadList(itemList, 0);
            RefreshDetails();        
        }

		private void RefreshDetails()
		{
			// Get all the items we need from the Interface
			this.activeAddress = null;
			// IPAddress needs, Address, SuffixOrigin, IsAutomaticPrivateAddressingActive
			for (int i = 0; i < this.active.GetIPProperties().UnicastAddresses.Count; ++i)
			{
				UnicastIPAddressInformation info = this.active.GetIPProperties().UnicastAddresses[i];
				IPv4InterfaceProperties ipProps = this.active.GetIPProperties().GetIPv4Properties();

                // The first IPv4 address is taken.
                if (ipProps != null && info.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !info.Address.IsIPv6LinkLocal && !info.Address.IsIPv6Multicast && !info.Address.IsIPv6SiteLocal)
				{
					this.activeAddress = info.Address;

					// A DHCP-origin address reports fallback when automatic private addressing is
					// active and auto otherwise; any other origin counts as static. The loop stops
					// at this first IPv4 address either way.
					if (info.SuffixOrigin == SuffixOrigin.OriginDhcp)
					{
                        this.origin = ipProps.IsAutomaticPrivateAddressingActive ? NetworkStatusPage.cFallback : NetworkStatusPage.cAuto;
						break;
					}
					else
					{
						this.origin = NetworkStatusPage.cStatic;
						break;
					}
				}
			}

            // Only a static origin maps to 'Static'; auto, fallback and an empty origin all give
            // 'DHCP'.
            this.mode = this.origin == cStatic ? "Static" : "DHCP";

			this.RaisePropertyChanged("NICName");
			this.RaisePropertyChanged("IPAddress");
			this.RaisePropertyChanged("MACAddress");
			this.RaisePropertyChanged("Mode");
		}

        private void networks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// get details from networks.ItemList.
            active = (NetworkInterface)networks.SelectedItem.Value;

			this.RefreshDetails();

        }

		private void OnTick(object sender, EventArgs args)
		{
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				// Matching by Id puts the freshly enumerated instance into both the wheel item and
				// active; if the selected adapter is no longer listed, nothing is refreshed.
				if (nic.Id == ((NetworkInterface)networks.SelectedItem.Value).Id)
				{
                    networks.SelectedItem.Value = nic;
                    active = nic;
                    this.RefreshDetails();
					break;
				}
			}
		}


		private void Page_Loaded(object sender, RoutedEventArgs e)
        {
			// Runs ten times a second; Page_Unloaded removes the timer so it stops calling into
			// the page.
			IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.1), OnTick);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
			IXMETRA.Timer.UI.Remove(OnTick);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).Close();
			return;
		}

		public void RaisePropertyChanged(string propertyName)
		{
			// Copying the handler to a local means a subscriber removed between the null check and
			// the call does not cause a null invocation.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

	}
}
