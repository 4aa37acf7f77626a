using System.IO;
using Thrift.Transport;
using Thrift.Protocol;

namespace Lorlerix.PE
{
  /// <summary>
  /// The class contains methods responsible for converting telegrams from byte array to structure and vice versa.
  /// </summary>
  public class ThriftUtil
  {
    /// <summary>
    /// This message converts byte array to corresponding telegram structures.
    /// </summary>
    /// <param name="b">Input byte array.</param>
    /// <param name="t">Input bytes are serialized to this structure.</param>
    public static void FromBytes<T>(byte[] b, ref T t) where T : Thrift.Protocol.TBase
    {
      // The same stream serves as input and output; only reading is used here.
      MemoryStream ms = new MemoryStream(b);
      TStreamTransport transport = new TStreamTransport(ms, ms);

      // Headers and bodies use the CSV protocol, so the wire form is comma-separated text, as the
      // decoder's marker "64,-87," shows.
      TCSVProtocol protocol = new TCSVProtocol(transport);

      t.Read(protocol);
    }

    /// <summary>
    /// This method converts the telegram structure to byte array.
    /// </summary>
    /// <param name="t">Input telegram structure is serialized.</param>
    /// <returns>Returns serialized byte array.</returns>
    public static byte[] ToBytes<T>(T t) where T : Thrift.Protocol.TBase
    {
      // Writing goes into an in-memory stream; ToArray returns everything written, whatever the
      // current position.
      MemoryStream ms = new MemoryStream();
      TStreamTransport transport = new TStreamTransport(ms, ms);

      TCSVProtocol protocol = new TCSVProtocol(transport);

      t.Write(protocol);

      return ms.ToArray();
    }
  }
}
