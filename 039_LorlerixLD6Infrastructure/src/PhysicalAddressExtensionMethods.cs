/*
 * Formats a PhysicalAddress as uppercase two-digit hex bytes joined by colons, so bytes 0, 26, 43
 * become 00:1A:2B; an empty address gives an empty string.
 */
using System.Net.NetworkInformation;

namespace Lorlerix.LD6.Infrastructure
{
    public static class PhysicalAddressExtensionMethods
    {
        public static string ToMAC(this PhysicalAddress addr)
        {
            string mac = "";
            byte[] addrBytes = addr.GetAddressBytes();
            for (int i = 0; i < addrBytes.GetLength(0); i++)
            {
                if (i > 0)
                {
                    mac += ":";
                }
                mac += addrBytes[i].ToString("X2");
            }
            return mac;
        }
    }
}
