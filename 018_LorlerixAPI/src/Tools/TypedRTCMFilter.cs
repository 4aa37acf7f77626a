using System.Collections.Generic;
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.Tools
{
    /// <summary>
    /// Accepts RTCM messages whose type number is in its list; an empty list accepts nothing.
    /// </summary>
    public class TypedRTCMFilter : IRTCMFilter
    {
        private List<int> acceptedTypes = new List<int>();

        public TypedRTCMFilter()
        {
        }

        public TypedRTCMFilter(IEnumerable<int> types)
        {
            if (types != null)
                acceptedTypes.AddRange(types);
        }

        public void AddType(int type)
        {
            if (!acceptedTypes.Contains(type))
                acceptedTypes.Add(type);
        }

        public void ClearTypes()
        {
            acceptedTypes.Clear();
        }

        public bool AcceptMessage(Message message)
        {
            return acceptedTypes.Contains(message.TheHeader.ident);
        }
    }

    /// <summary>
    /// Accepts every RTCM message.
    /// </summary>
    public class AllMessagesRTCMFilter : IRTCMFilter
    {
        public bool AcceptMessage(Message message)
        {
            return true;
        }
    }
}
