using System;

namespace Lorlerix.API
{
    /// <summary>
    /// Base of the decoded receiver messages: a numeric ident, the message type name and a
    /// description.
    /// </summary>
    public class GPSInfo
    {
        public GPSInfo(string type)
            : this(0, type, type)
        {
        }

        public GPSInfo(int ident, string type)
            : this(ident, type, type)
        {
        }

        public GPSInfo(int ident, string type, string desc)
        {
            InfoID = ident;
            InfoType = type;
            Description = desc;
        }

        public int InfoID { get; protected set; }
        public string InfoType { get; protected set; }
        public string Description { get; protected set; }
        /// <summary>
        /// When the message was received.
        /// </summary>
        public DateTime When { get; set; }
    }
}
