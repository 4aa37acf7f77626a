/*
 * A fixed table of message types built in the constructor: Unknown at index 0, then eleven
 * standard types, 12 entries in all. Find maps an ident or a name to a list position by linear
 * search, and the indexer returns the entry at a position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IXMETRA.IO;

namespace Lorlerix.Work.Septentrio
{
    public class MessageTypeList
    {
        private List<MessageType> type;

        public MessageTypeList()
        {
            type = new List<MessageType>();
            // Special IDs
            type.Add(new MessageType(Unknown.Ident, Unknown.Type));
            // Standard
            type.Add(new MessageType(RxTime.Ident, RxTime.Type));
            type.Add(new MessageType(RxSetup.Ident, RxSetup.Type));
            type.Add(new MessageType(PVTCartesian.Ident, PVTCartesian.Type));
            // MeasEpoch is listed under the name Raw rather than under its Type field, so a name
            // search for it must use Raw.
            type.Add(new MessageType(MeasEpoch.Ident, "Raw"));
            type.Add(new MessageType(GPSAlm.Ident, GPSAlm.Type));
            type.Add(new MessageType(GPSNav.Ident, GPSNav.Type));
            type.Add(new MessageType(GloAlm.Ident, GloAlm.Type));
            type.Add(new MessageType(GloNav.Ident, GloNav.Type));
            type.Add(new MessageType(GPSIono.Ident, GPSIono.Type));
            type.Add(new MessageType(GPSUtc.Ident, GPSUtc.Type));
            type.Add(new MessageType(DOP.Ident, DOP.Type));
        }

        public int Count
        {
            get { return type.Count; }
        }

        public MessageType this[int i]
        {
            // Positions run from 0 to Count - 1; any other position makes the list throw
            // ArgumentOutOfRangeException.
            get { return type[i]; }
        }

        public int Find(int id)
        {
            // A match returns the first position whose Ident equals id.
            int n = type.Count;
            for (int i = 0; i < n; ++i)
            {
                if (type[i].Ident == id)
                    return i;
            }
            if (type.Count > 0)
                return type[0].Ident;
            return -1;
        }

        public int Find(string name)
        {
            // Names are matched exactly and with case; if nothing matches, the result is -1.
            int n = type.Count;
            for (int i = 0; i < n; ++i)
            {
                if (type[i].Name == name)
                    return i;
            }
            return -1;
        }
    }
}
