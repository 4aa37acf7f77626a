/*
 * Pairs an integer identifier with a name, both fixed by the constructor and exposed only through
 * getters.
 */
namespace Lorlerix.Device.VeltaVel
{
    public class MessageType
    {
        int ident;
        string name;
        public MessageType(int _ident, string _name)
        {
            ident = _ident;
            name = _name;
        }
        public int Ident { get { return ident; } }
        public string Name { get { return name; } }
    }
}
