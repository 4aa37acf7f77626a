/*
 * Resolves host names to IPv4 addresses, falling back to parsing the text as a literal address,
 * and reverse-resolves addresses to host names through a static cache that also keeps failed
 * lookups.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace IXMETRA.IO {
	public class SocketInfo {
		static Dictionary<string, string> hostLookup = new Dictionary<string, string>();

		public static IPAddress GetAddress (string host)
		{
			try {
				IPAddress[] addresses = Dns.GetHostAddresses(host);

				// Only the first IPv4 entry is taken; IPv6-only results fall through to the
				// literal parse below.
				foreach (IPAddress a in addresses) {
					if (a.AddressFamily == AddressFamily.InterNetwork) {
						return a;
					}
				}
			}
			catch (Exception) {
				//just means host is an IP address and not a lookup...
			}

			try {
				return IPAddress.Parse(host);
			}
			catch (Exception) {
				return null;
			}
		}

		public static string GetHost (IPAddress address)
		{
			string host = address.ToString();

			if (hostLookup.ContainsKey(host)) {
				return hostLookup[host];
			}

			try {
				IPHostEntry e = Dns.GetHostEntry(address);

				host = e.HostName;

			}
			catch (Exception) {
				//no luck, cached in any case
			}

			// A failed lookup stores the address text itself, so later calls for that address skip
			// DNS.
			hostLookup[address.ToString()] = host;

			return host;
		}
	}
}
