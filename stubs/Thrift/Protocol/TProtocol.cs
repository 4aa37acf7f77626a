// Stand-in for the Thrift library (synchronous API): the base of the protocols, reading and writing
// the plain field types over a transport.
using Thrift.Transport;

namespace Thrift.Protocol
{
    public abstract class TProtocol
    {
        protected TTransport trans;

        protected TProtocol(TTransport trans)
        {
            this.trans = trans;
        }

        public abstract void WriteByte(sbyte b);
        public abstract void WriteI16(short i16);
        public abstract void WriteI32(int i32);

        public abstract sbyte ReadByte();
        public abstract short ReadI16();
        public abstract int ReadI32();
    }
}
