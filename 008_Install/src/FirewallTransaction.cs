using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Install
{
    /// <summary>
    /// Opens or closes firewall access through netsh, either for listed ports or for a program.
    /// Unwind applies the opposite action.
    /// </summary>
    public class FirewallTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "action");
            return new FirewallTransaction(name, parameters);
        }

        private string target;
        // prefer to use ports for security
        private string protocol = "TCP";
        private List<int> ports = new List<int>();
        private bool openFirewall = true;


        public FirewallTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            target = GetParameter("target", null);
            // The protocol is uppercased, so "tcp" and "TCP" are the same, and TCP is the default.
            protocol = GetParameter("protocol", "tcp").ToUpper();

            // Ports are optional - if given then target should be omitted
            string portString = GetParameter("ports", "");
            if (!string.IsNullOrEmpty(portString))
            {
                int value;
                // Any character other than a digit or "+" splits the list. For example "80, 443"
                // gives 80 and 443, and empty pieces fail to parse and are skipped.
                string[] portStrings = Regex.Split(portString, "[^\\d+]");
                foreach (string str in portStrings)
                {
                    value = 0;
                    if (int.TryParse(str, out value))
                        ports.Add(value);
                }
            }
            
            // Any action other than "open" means close.
            openFirewall = Parameters["action"].ToLower() == "open";

            UpdateFirewall(openFirewall);
        }
        
        protected override void DoUnwind()
        {
            UpdateFirewall(!openFirewall);
        }

        // Configures Windows firewall to default for the given action
        private void UpdateFirewall(bool open)
        {
            // In port mode, target is only quoted for netsh and is not checked afterwards. Target
            // may be null here.
            if (ports.Count > 0)
            {
                string targetEscaped = Utils.Quote(target);
                foreach (var port in ports)
                {
                    Utils.Execute("netsh.exe", LogOutput,
                        "firewall add portopening",
                        protocol,
                        port.ToString(),
                        targetEscaped,
                        open ? "ENABLE" : "DISABLE",
                        "ALL");
                }
            }
            else
            {
                // This runs again on Unwind. Path.Combine returns the same rooted path, so
                // repeating it does not change the target.
                target = Path.Combine(Context.InputFolder, target);

                string targetName = Path.GetFileName(target);
                string targetEscaped = Utils.Quote(target);
                if (open)
                {
                    // Open the firewall silently for executable given
                    // eg ... netsh firewall add allowedprogram  program=c:\temp\firewallTest.exe name=firewallTest mode=ENABLE
                    Utils.Execute("netsh.exe", LogOutput, "firewall add allowedprogram", targetEscaped, Utils.Quote(targetName), "ENABLE");
                }
                else
                {
                    // Close firewall unconditionally for executable given
                    Utils.Execute("netsh.exe", LogOutput, "firewall delete allowedprogram", targetEscaped);
                }

                // Only program mode reads netsh back to check the result; a mismatch throws.
                if (!EnsureAction(open))
                {
                    throw new TransactionException(this, "Unable to " + (open ? "open" : "close" ) + " firewall for target " + targetEscaped);
                }
            }
        }

        private bool EnsureAction(bool shouldBeOpen)
        {
            // Get a list of allowed programs
            string result = Utils.Execute("netsh.exe", "firewall show allowedprogram");

            // Splitting on both CR and LF leaves empty entries between lines, which match nothing.
            string[] lines = result.Split(System.Environment.NewLine.ToCharArray());

            string searchTarget = target.ToLower();
            bool foundOpened = false;

            foreach (string line in lines)
            {
                // Look for results with Enable and our surrogate target on the same line
                // Assume other results are Disable (or also having this target, which is unlikely)
                if (line.StartsWith("Enable   ") && line.ToLower().Contains(searchTarget))
                {
                    foundOpened = true;
                    break;
                }
            }

            return foundOpened == shouldBeOpen;
        }

    }
}
