// Stand-in for the Thrift library: the CSV protocol, where each field is its value in decimal ASCII
// followed by a comma (a header of @, -'W', 10, 0, 0, 8, crc is "64,-87,10,0,0,8,<crc>,").
using System.Globalization;
using System.IO;
using System.Text;
using Thrift.Transport;

namespace Thrift.Protocol
{
    public class TCSVProtocol : TProtocol
    {
        public TCSVProtocol(TTransport trans)
            : base(trans)
        {
        }

        public override void WriteByte(sbyte b)
        {
            WriteField(b.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteI16(short i16)
        {
            WriteField(i16.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteI32(int i32)
        {
            WriteField(i32.ToString(CultureInfo.InvariantCulture));
        }

        public override sbyte ReadByte()
        {
            return sbyte.Parse(ReadField(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        public override short ReadI16()
        {
            return short.Parse(ReadField(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        public override int ReadI32()
        {
            return int.Parse(ReadField(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        private void WriteField(string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text + ",");
            trans.Write(b, 0, b.Length);
        }

        // Reads up to and including the next comma and returns the text before it.
        private string ReadField()
        {
            StringBuilder sb = new StringBuilder();
            byte[] b = new byte[1];
            for (;;)
            {
                if (trans.Read(b, 0, 1) != 1)
                    throw new EndOfStreamException("CSV field not terminated by ','");
                if (b[0] == (byte)',')
                    return sb.ToString();
                sb.Append((char)b[0]);
            }
        }
    }
}
