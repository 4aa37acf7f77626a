/*
 * Turns raw ADL property values into short, often two-line, button labels. MakeLabel returns the
 * mapped label, or the value itself when no entry exists.
 */
using System.Collections.Generic;
using Lorlerix.API;

namespace Lorlerix.DeviceAddin.PacificADL
{
    static class Utils
    {
        public static Dictionary<string, string> pcadlLabels;

        static Utils()
        {
            pcadlLabels = new Dictionary<string, string>();
            pcadlLabels["Trans-T/O"] = "Transp.\n(T/O)";
            pcadlLabels["Trans-TERM"] = "Transp.\n(term.)";
            pcadlLabels["TrimMarkII"] = "Trim-\nMark II";
            pcadlLabels["TrimTalk450S"] = "Trim-\nTalk";
            pcadlLabels["TrimMark3"] = "Trim-\nMark 3";
            pcadlLabels["FEC OFF"] = "FEC\nOff";
            pcadlLabels["FEC ON"] = "FEC\nOn";
            // The key is the enum member's name, so it matches text produced by ToString on
            // SquelchLevel.Medium.
            pcadlLabels[Lorlerix.API.CorrectionDevice.SquelchLevel.Medium.ToString()] = "Med.";
        }

        /// <summary>
        /// Lookup uses the dictionary's default case-sensitive comparer. For example "FEC ON" gives
        /// "FEC\nOn", while "fec on" comes back unchanged.
        /// </summary>
        public static string MakeLabel(string propertyValue)
        {
            if (pcadlLabels.ContainsKey(propertyValue))
                return pcadlLabels[propertyValue];

            return propertyValue;
        }
    }
}
