// Stand-in for the Thrift library (synchronous API): the base of the byte transports.
namespace Thrift.Transport
{
    public abstract class TTransport
    {
        public abstract int Read(byte[] buf, int off, int len);
        public abstract void Write(byte[] buf, int off, int len);
    }
}
