/*
 * Maps the protocol, modulation and FEC strings defined in the PCADL constant classes to display
 * text. Any term without an entry, including PCADLProtocol.Unsupported, returns "unknown".
 */
namespace Lorlerix.Device.PacificADL
{
    using System.Collections.Generic;

    public static class PCADLLookup
    {
        #region static construction
        static PCADLLookup()
        {
            valueLookup = new Dictionary<string,string>();

            valueLookup["Trans-T/O"] = "Trans. EOT (timeout)";
            valueLookup["Trans-TERM"] = "Trans. (term)";
            valueLookup["PACKET"] = "Packet";

            valueLookup["TrimMarkII"] = "TrimMarkII/IIE";
            valueLookup["TrimTalk450S"] = "TrimTalk 450S";
            valueLookup["SATEL"] = "SATEL";
            valueLookup["TT450S"] = "TT450S (HW)";
            valueLookup["TrimMark3"] = "TRIMMARK 3";

            valueLookup["GMSK"] = "GMSK";
            valueLookup["4-FSK"] = "4-level FSK";

            valueLookup["FEC OFF"] = "FEC Off";
            valueLookup["FEC ON"] = "FEC On";
        }
        #endregion

        #region Lookup service
        public static string Lookup(string term)
        {
            // Matching is exact and case-sensitive, so "gmsk" returns "unknown" while "GMSK"
            // returns "GMSK".
            if (valueLookup.ContainsKey(term))
            {
                return valueLookup[term];
            }

            return "unknown";
        }

        private static Dictionary<string, string> valueLookup;
        #endregion
    }
}
