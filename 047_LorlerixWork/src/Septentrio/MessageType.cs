/*
 * Pairs a numeric message ident with a display name. Both are fixed at construction and read by
 * MessageTypeList's lookups.
 */
using System.Windows.Forms;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
    public class MessageType
    {
        private int ident;
        private string name;

        public MessageType(int ident, string name)
        {
            this.ident = ident;
            this.name = name;
        }

        public int Ident
        {
            get { return ident; }
        }

        public string Name
        {
            get { return name; }
        }
    }
}
