/*
 * Decodes a dilution-of-precision message body into three floats for horizontal, vertical and time
 * DOP, read in PC byte order and each multiplied by 100. The valid flag is cleared by Reset and is
 * set only after all three values have been read.
 */
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.Topcon112T
{
	public class DOP
	{
		public const string ID = "DP"; // don't change this!

		public float hdop;
		public float vdop;
		public float tdop;

		private bool valid;

		public DOP()
		{
			Reset();
		}

		public DOP(Message message)
		{
			SetFrom(message);
		}

		public bool IsValid()
		{
			return valid;
		}

		public void Reset()
		{
			hdop = (float)0;
			vdop = (float)0;
			tdop = (float)0;

			valid = false;
		}

		public bool SetFrom(Message message)
		{
			// Resetting first means that if a read throws partway through, valid stays false.
			Reset();

			Bytes content = message.Content;
			BytesReader src = new BytesReader(content);
			OrderedBinaryReader sr = new OrderedBinaryReader(src, ByteOrder.PC);


			// The stored value is 100 times the received one, so a received 1.25 becomes 125.
			hdop = sr.ReadSingle() * (float)(100.0);
			vdop = sr.ReadSingle() * (float)(100.0);
			tdop = sr.ReadSingle() * (float)(100.0);
			valid = true;
			return true;
		}
	}
}
