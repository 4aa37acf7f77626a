// Stand-in for the Thrift library (synchronous API): a structure that reads and writes itself through a protocol.
namespace Thrift.Protocol
{
    public interface TBase
    {
        void Read(TProtocol iprot);
        void Write(TProtocol oprot);
    }
}
