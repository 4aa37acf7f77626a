/*
 * Immutable pair of a numeric block ID and the type name that the decoder writes into a message
 * for that ID.
 */
namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class MessageType
    {
        private int ident;

        private string name;

        public MessageType(int _ident, string _name)
        {
            ident = _ident;
            name = _name;
        }

        public int Ident
        {
            get
            {
                return ident;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}
