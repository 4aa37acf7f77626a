/*
 * Applies saved LAN settings to every adapter that reports IPv4 properties, while impersonating
 * the configured admin account. Each adapter is set to DHCP with an alternate configuration, or to
 * a static address, according to its saved mode. Errors are written to the event log and do not
 * stop the loop. Whether or not anything fails, the state then changes to the router-starting
 * state, which is also its failure state.
 */
using System;
using System.Net.NetworkInformation;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    /// <summary>
    /// Applies the saved configuration to each network adapter.
    /// </summary>
    public class ConfigureNetworkState : LD6State
    {
        #region Member variables
        private static ConfigureNetworkState instance = new ConfigureNetworkState();

        /// <summary>
        /// When false, OnExecute skips all adapter configuration and goes straight to the
        /// router-starting state.
        /// </summary>
        private bool updateAdapters = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an instance of the ConfigureNetworkState class.
        /// </summary>
        private ConfigureNetworkState()
            : base("Setting network configuration", ServiceStartingState<StartRouterState>.Instance)
        {
        }
        #endregion

        #region Public interface
        /// <summary>
        /// Retrieves an instance of the ConfigureNetworkState class.
        /// </summary>
        public static ConfigureNetworkState Instance
        {
            get { return instance; }
        }
        #endregion

        protected override void OnExecute(Machine stateMachine)
        {
            if (updateAdapters)
            {
                // The impersonation is scoped by using, so it ends after the last adapter is
                // processed, before the state changes.
                using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
                {
                    // Configure each network adapter.
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // Only NetworkInformationException is caught, and per adapter, so one
                        // failing adapter is logged and the rest are still configured; any other
                        // exception leaves OnExecute.
                        try
                        {
                            if (adapter.GetIPProperties() != null && adapter.GetIPProperties().GetIPv4Properties() != null)
                            {
                                string lanName = adapter.Name;

                                // Each setting is looked up by the adapter's name plus a field
                                // suffix, and the adapter's physical address, formatted by ToMAC,
                                // identifies it to the configurator.
                                SetNetwork(Settings.App.GetLanValue(lanName, "_Mode"), lanName, adapter.GetPhysicalAddress().ToMAC(),
                                    Settings.App.GetLanValue(lanName, "_IPAddress"),
                                    Settings.App.GetLanValue(lanName, "_SubnetMask"),
                                    Settings.App.GetLanValue(lanName, "_GatewayAddress"));
                            }
                            else
                            {
                                EventReport err = new EventReport("Unable to get IPv4 properties for network adapter", EventType.Error, "ConfigureNetworkState", adapter.Name + " - " + adapter.Description);
                                EventLogger.TheEventLog.Add(err);
                            }
                        }
                        catch (NetworkInformationException ex)
                        {
                            EventReport err = new EventReport("Exception caught when configuring network", EventType.Error, "ConfigureNetworkState", ex.Message);
                            EventLogger.TheEventLog.Add(err);
                        }
                    }
                }
            }

            // This transition does not depend on any of the configuration results above, so logged
            // failures never block startup.
            ld6.ChangeStateAsync(ServiceStartingState<StartRouterState>.Instance);
        }

        private void SetNetwork(string mode, string lanName, string macAddress, string ipAddress, string subnetMask, string gatewayAddress)
        {
            // Only the exact string "DHCP" selects DHCP; any other mode, including a missing
            // value, is treated as static.
            if (mode == "DHCP")
            {
                uint result = NetworkConfigurator.SetDHCP(macAddress);
                // A nonzero result is only logged; the alternate configuration is still applied.
                if (result != 0)
                {
                    EventReport err = new EventReport(String.Format("Failed to set DHCP: Error code({0})", result), EventType.Error, "ConfigureNetworkState", macAddress);
                    EventLogger.TheEventLog.Add(err);
                }

                // In DHCP mode the saved address, mask and gateway are used as the alternate
                // configuration rather than discarded.
                NetworkConfigurator.SetDHCPAlternate(lanName, ipAddress, subnetMask, gatewayAddress);
            }
            else
            {
                // The alternate configuration is disabled before the static address is set, so a
                // static adapter keeps no leftover alternate settings.
                NetworkConfigurator.DisableDHCPAlternate(lanName);

                uint result = NetworkConfigurator.SetIP(macAddress, ipAddress, subnetMask, gatewayAddress);
                if (result != 0)
                {
                    EventReport err = new EventReport(String.Format("Failed to set static IP: Error code({0})", result), EventType.Error, "ConfigureNetworkState", String.Format("{0}, {1}, {2}, {3}", macAddress, ipAddress, subnetMask, gatewayAddress));
                    EventLogger.TheEventLog.Add(err);
                }
            }
        }        
    }
}
