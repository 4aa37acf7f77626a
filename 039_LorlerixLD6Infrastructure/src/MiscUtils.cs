/*
 * Changes Windows network settings for one adapter and picks screens for the application windows.
 * NetworkConfigurator finds IP-enabled adapters by MAC address through WMI
 * Win32_NetworkAdapterConfiguration and calls their EnableStatic, SetGateways or EnableDHCP
 * methods, returning the WMI ReturnValue as a uint. The DHCP alternate methods instead find the
 * adapter GUID from its connection name in the registry and write keys under HKEY_LOCAL_MACHINE
 * directly. LD6Screens returns either the primary screen or the widest one.
 */
using System;
using System.Linq;
using System.Management;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Lorlerix.LD6.Infrastructure
{
    public class NetworkConfigurator
    {
        /// <summary>
        /// The MAC address must be in the form WMI reports, colon-separated uppercase hex such as
        /// ToMAC produces. Every matching adapter is configured in turn and the first failing code
        /// is returned at once; 0 comes back both on success and when no adapter matches.
        /// </summary>
        public static uint SetIP(string macAddress,
                                   string ipAddress,
                                   string subnetMask,
                                   string gateway)
        {

            string q = string.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=TRUE AND MACAddress='{0}'", EscapeWql(macAddress));
            using(var searcher = new ManagementObjectSearcher(q))
            {
                using(var objectCollection = searcher.Get())
                {
                    foreach (ManagementObject managementObject in objectCollection)
                    {
                        using (var enableStatic = managementObject.GetMethodParameters("EnableStatic"))
                        {
                            //
                            // Set IP
                            //
                            if (!string.IsNullOrEmpty(ipAddress) || !string.IsNullOrEmpty(subnetMask))
                            {
                                if (!string.IsNullOrEmpty(ipAddress))
                                    enableStatic["IPAddress"] = new string[] { ipAddress };

                                if (!string.IsNullOrEmpty(subnetMask))
                                    enableStatic["SubnetMask"] = new string[] { subnetMask };

                                uint returnValue = InvokeMethod(managementObject, "EnableStatic", enableStatic, null);
                                // Return values 0 and 1 count as success, and 94 is also let
                                // through here for EnableStatic; any other code is returned to the
                                // caller.
                                if (returnValue > 1 && returnValue != 94)
                                {
                                    return returnValue;
                                }
                            }
                            //
                            // Now Set Gateway
                            //
                            if (!string.IsNullOrEmpty(gateway))
                            {
                                using (var setGateways = managementObject.GetMethodParameters("SetGateways"))
                                {
                                    setGateways["DefaultIPGateway"] = new string[] { gateway };
                                    // A single gateway is passed with a cost metric of 1.
                                    setGateways["GatewayCostMetric"] = new ushort[] { 1 };
                                    managementObject.InvokeMethod("SetGateways", setGateways, null);

                                    uint returnValue = InvokeMethod(managementObject, "SetGateways", setGateways, null);
                                    if (returnValue > 1)
                                    {
                                        return returnValue;
                                    }
                                }
                            }
                        }
                    }//foreach
                }
            }        
            return 0;
        }


        /// <summary>
        /// Switches every matching adapter to DHCP with no parameters. As in SetIP, codes 0 and 1
        /// pass, and 0 is also returned when no adapter matches.
        /// </summary>
        public static uint SetDHCP(string macAddress)
        {
            string q = string.Format("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=TRUE AND MACAddress='{0}'", EscapeWql(macAddress));
            using (var searcher = new ManagementObjectSearcher(q))
            {
                using (var objectCollection = searcher.Get())
                {
                    foreach (ManagementObject managementObject in objectCollection)
                    {
                        uint returnValue = InvokeMethod(managementObject, "EnableDHCP", null, null);
                        if (returnValue > 1)
                        {
                            return returnValue;
                        }
                    }
                }
            }        
            return 0;
        }

        /// <summary>
        /// Writes an alternate configuration for the connection named lanName and makes it the
        /// interface's active configuration. If the Alternate_ key for the GUID from GetLanGuid
        /// does not exist, nothing is written. The keys are opened writable under
        /// HKEY_LOCAL_MACHINE, so the process needs rights to change them.
        /// </summary>
        public static void SetDHCPAlternate(string lanName,
                           string ipAddress,
                           string subnetMask,
                           string gateway)
        {

            string guid = GetLanGuid(lanName);
            RegistryKey dhclientKey = Registry.LocalMachine.OpenSubKey(string.Format("SYSTEM\\CurrentControlSet\\Services\\Dhcp\\Configurations\\Alternate_{0}", guid), true);
            if (dhclientKey != null)
            {
                RegistryKey interfaceKey = Registry.LocalMachine.OpenSubKey(string.Format("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\{0}", guid), true);

                // The Options value is three 24-byte records, one per option: an 8-byte option
                // code, an 8-byte length of 4, a 4-byte int.MaxValue and then four address bytes.
                // Three records give the 72 bytes reserved here. BitConverter writes the numbers
                // in machine byte order, which is little-endian on x86 and x64.
                List<Byte> ipaddressList = new List<byte>(72);
                //Options IP Address
                ipaddressList.AddRange(BitConverter.GetBytes((long)50));
                ipaddressList.AddRange(BitConverter.GetBytes((long)4));
                ipaddressList.AddRange(BitConverter.GetBytes(int.MaxValue));//Forever!
                ipaddressList.AddRange(IPAddressToBytes(ipAddress));
                //Options Subnet Mask
                ipaddressList.AddRange(BitConverter.GetBytes((long)1));
                ipaddressList.AddRange(BitConverter.GetBytes((long)4));
                ipaddressList.AddRange(BitConverter.GetBytes(int.MaxValue));//Forever!
                ipaddressList.AddRange(IPAddressToBytes(subnetMask));
                //Options Default Gateway
                ipaddressList.AddRange(BitConverter.GetBytes((long)3));
                ipaddressList.AddRange(BitConverter.GetBytes((long)4));
                ipaddressList.AddRange(BitConverter.GetBytes(int.MaxValue));//Forever!
                ipaddressList.AddRange(IPAddressToBytes(gateway));
                dhclientKey.SetValue("Options", ipaddressList.ToArray(), RegistryValueKind.Binary);

                //Remove
                interfaceKey.DeleteValue("ActiveConfigurations", false);

                //Add
                interfaceKey.SetValue("ActiveConfigurations", new string[] { "Alternate_" + guid }, RegistryValueKind.MultiString);
            }
        }

        /// <summary>
        /// Removes only the interface's ActiveConfigurations value; the Options under the
        /// Alternate_ key stay in place, and a value that is already missing raises no error.
        /// </summary>
        public static void DisableDHCPAlternate(string lanName)
        {
            string guid = GetLanGuid(lanName);
            RegistryKey interfaceKey = Registry.LocalMachine.OpenSubKey(string.Format("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\{0}", guid), true);
            //Remove
            interfaceKey.DeleteValue("ActiveConfigurations", false);
        }

        /// <summary>
        /// Parses each dot-separated part with Convert.ToByte, which throws for a part that is not
        /// a number from 0 to 255. The number of parts is not checked.
        /// </summary>
        static IEnumerable<Byte> IPAddressToBytes(string ipAddress)
        {
            string[] dot = ipAddress.Split('.');
            byte[] bytes = new byte[dot.GetLength(0)];
            for (int i = 0; i < dot.GetLength(0); i++)
            {
                bytes[i] = Convert.ToByte(dot[i]);
            }
            return bytes;
        }

        /// <summary>
        /// Searches the GUID-named keys under Control\Network, and then their GUID-named subkeys,
        /// for a Connection subkey whose Name equals lanName exactly, with case counting. Returns
        /// that subkey name with its braces, as the Alternate_ and Interfaces key paths built from
        /// it use it, or an empty string when nothing matches.
        /// </summary>
        static string GetLanGuid(string lanName)
        {
            RegistryKey controlKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Network");
            foreach (string keyName in controlKey.GetSubKeyNames())
            {
                if (keyName.StartsWith("{"))
                {
                    RegistryKey tempKey = controlKey.OpenSubKey(keyName);
                    try
                    {
                        foreach (string tempKeyName in tempKey.GetSubKeyNames())
                        {
                            if (tempKeyName.StartsWith("{"))
                            {
                                using (RegistryKey tempKey2 = tempKey.OpenSubKey(tempKeyName))
                                {
                                    // An error while reading one adapter's keys is swallowed, and
                                    // the search moves on to the next adapter.
                                    try
                                    {
                                        using (RegistryKey neededKey = tempKey2.OpenSubKey("Connection"))
                                        {
                                            if (neededKey != null)
                                            {
                                                object val = neededKey.GetValue("Name");
                                                if (val != null)
                                                {
                                                    string displayName = val.ToString();
                                                    if (displayName == lanName)
                                                    {
                                                        return tempKeyName;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //catch unauthorization issue
                                    catch (Exception)
                                    { }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The per-class key is disposed even when the search returns from inside
                        // the loop.
                        if (tempKey != null)
                            tempKey.Dispose();
                    }
                
                }

            }
            return "";
        }

        /// <summary>
        /// Runs a WMI method and reads its ReturnValue out parameter as a uint, the code that SetIP
        /// and SetDHCP compare.
        /// </summary>
        private static uint InvokeMethod(
            ManagementObject managementObject,
            string methodName,
            ManagementBaseObject inParam,
            InvokeMethodOptions options)
        {
            ManagementBaseObject outParam = managementObject.InvokeMethod(methodName, inParam, options);
            return Convert.ToUInt32(outParam.Properties["ReturnValue"].Value);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; in the other order, the backslash
        /// added before each quote would be doubled as well. For example a'b becomes a\'b and stays
        /// inside the quoted WQL literal. Null stays null, and string.Format then inserts an empty
        /// string.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
      

        static void displayProperties(string title, System.Management.PropertyDataCollection properties)
        {

            var stringBuilder = new System.Text.StringBuilder();

            stringBuilder.AppendLine(title);
            stringBuilder.AppendLine();

            foreach (PropertyData property in properties)
            {
                if (property.IsArray)
                {
                    stringBuilder.Append(property.Name + ": ");
                    if (property.Value != null)
                    {
                        foreach (object i in (Array)property.Value)
                        {
                            stringBuilder.Append(i.ToString() + ",");
                        }
                    }
                    stringBuilder.AppendLine();

                }
                else
                    stringBuilder.AppendLine(property.Name + ": " + property.Value);
            }

            System.Windows.Forms.MessageBox.Show(stringBuilder.ToString());
        }
    }

    public static class LD6Screens
    {
        /// <summary>
        /// Gets the main LD6 product screen 
        /// </summary>
        public static Screen LD6
        {
            get
            {
                return System.Windows.Forms.Screen.PrimaryScreen;
            }
        }

        /// <summary>
        /// Gets the screen the apps should use.
        /// On a developer machine the primary screen is used.
        /// </summary>
        public static Screen Apps
        {
            get            
            {
                // The primary screen is kept when the file C:\Lorlerix.dev exists; otherwise the
                // screen with the widest bounds is chosen.
                Screen screen = System.Windows.Forms.Screen.PrimaryScreen;
                if(System.IO.File.Exists(@"C:\Lorlerix.dev") == false)
                {
                    int best = 0;
                    //
                    // We want to use the widest screen to ensure that everything fits without scrolling.
                    // This may not be technically correct, but as a hack I'll accept it.
                    //
                    foreach(Screen scr in System.Windows.Forms.Screen.AllScreens)
                    {
                        // The strict comparison keeps the first of equally wide screens: widths
                        // 1920, 2560, 2560 select the first 2560-wide screen. Because best starts
                        // at 0, the primary default is always replaced by the widest screen found.
                        if(best < scr.Bounds.Width)
                        {
                            best = scr.Bounds.Width;
                            screen = scr;
                        }
                    }
                }
                
                return screen;
            }
        }

    }

}
