/*
 * Decodes a position of three doubles (x, y, z) read in order from a message's content with
 * ByteOrder.PC; valid starts false and becomes true only after SetFrom reads all three values.
 */
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.Topcon112T
{
  public class RxPosn
  {
    public const string ID = "PO";

    public double x, y, z;

    private bool valid = false;

    public RxPosn()
    {
      Reset();
    }

    public RxPosn(Message message)
    {
      SetFrom(message);
    }

    public bool IsValid()
    {
      return valid;
    }

    public void Reset()
    {
      x = 0.0;
      y = 0.0;
      z = 0.0;

      valid = false;
    }

    public bool SetFrom(Message message)
    {
      // Reset first, so if a read throws partway through, valid stays false even though some
      // coordinates may already hold new values.
      Reset();

      Bytes msg_content = message.Content;

      BytesReader reader = new BytesReader(msg_content);
      OrderedBinaryReader binary = new OrderedBinaryReader(reader, ByteOrder.PC);

      x = binary.ReadDouble();

      y = binary.ReadDouble();

      z = binary.ReadDouble();

      valid = true;
      return true;
    }
  }
}
