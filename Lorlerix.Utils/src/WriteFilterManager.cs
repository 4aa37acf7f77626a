using System;
using Microsoft.Win32;

namespace Lorlerix.Utils
{
    /// <summary>
    /// The Enhanced Write Filter of Windows XP Embedded on the system volume, driven through
    /// ewfmgr.exe.
    /// </summary>
    public static class WriteFilterManager
    {
        /// <summary>
        /// True on Windows XP Embedded (ProductSuite lists "EmbeddedNT").
        /// </summary>
        public static bool IsXPEmbedded
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return false;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions"))
                {
                    string[] suite = key == null ? null : key.GetValue("ProductSuite") as string[];
                    return suite != null && Array.IndexOf(suite, "EmbeddedNT") >= 0;
                }
            }
        }

        /// <summary>
        /// True when ewfmgr reports the filter on c: in state ENABLED.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                ProcessStarter starter = new ProcessStarter("ewfmgr.exe");
                starter.CommandLineArguments = "c:";
                starter.AllowNonZeroExit = false;
                string output;
                try
                {
                    output = starter.ExecuteAndReadOutput();
                }
                catch (ExternalAppException)
                {
                    return false;
                }
                foreach (string line in output.Split('\n'))
                {
                    string[] words = line.Split(new char[] { ' ', '\t', '\r', '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 2 && words[0] == "State")
                        return words[1] == "ENABLED";
                }
                return false;
            }
        }

        public static bool Enable()
        {
            return RunEwfMgr("c: -enable");
        }

        /// <summary>
        /// With commit the overlay is written to disk and the filter is off at once; without it the
        /// filter is off from the next boot.
        /// </summary>
        public static bool Disable(bool commit)
        {
            return RunEwfMgr(commit ? "c: -commitanddisable -live" : "c: -disable");
        }

        private static bool RunEwfMgr(string arguments)
        {
            ProcessStarter starter = new ProcessStarter("ewfmgr.exe");
            starter.CommandLineArguments = arguments;
            starter.AllowNonZeroExit = false;
            try
            {
                starter.ExecuteAndReadOutput();
                return true;
            }
            catch (ExternalAppException)
            {
                return false;
            }
        }
    }
}
