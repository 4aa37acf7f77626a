using System.Windows;
using System.Windows.Controls;
using Lorlerix.Utils;
using IXMETRA.GNSS;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Reply Class
    /// RE Reply
    /// [ID,content,cksum]
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// Two-letter identifier that marks a reply message; compared against the leading token of
        /// incoming content.
        /// </summary>
        public const string ID = "RE";
    }

    // thanks to http://en.wiktionary.org/wiki/Appendix:NMEA_talker_IDs
    public class NMEA
    {
        /// <summary>
        /// Talker prefixes: GN for combined constellations, GP for GPS alone, GL for GLONASS alone.
        /// </summary>
        public const string ID_GN = "GN";//multi GNSS
        public const string ID_GP = "GP";//GPS
        public const string ID_GL = "GL";//GLONASS
    }
}
