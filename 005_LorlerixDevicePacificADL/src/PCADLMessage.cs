using System;
using Lorlerix.API.Device;

using IXMETRA.IO;

namespace Lorlerix.Device.PacificADL
{
	/// <summary>
	/// A Pacific Crest message.
	/// </summary>
	public class PCADLMessage : ICheckedMessage
	{
		/// <summary>
		/// Start of Header code.
		/// </summary>
		public const byte SOH = 0x01;

		/// <summary>
		/// Offset of message code.
		/// </summary>
		protected const int codeOffset = 1;

		/// <summary>
		/// True if the message is valid, false otherwise.
		/// </summary>
		private bool valid = false;
		/// <summary>
		/// The message.
		/// </summary>
		protected StdMessage message;
		/// <summary>
		/// Offset with the position of the payload in the message content.
		/// </summary>
		protected int payloadOffset = 2;

		/// <summary>
		/// MessageCode.
		/// </summary>
		public PCADLMessage(byte messageCode)
		{
			// Layout: SOH at index 0 and code at index 1 (codeOffset), with arguments from index 2
			// (payloadOffset).
			message = new StdMessage("Pacific Crest message 0x" + messageCode.ToString("x2"));
			message.AddBytes(SOH);
			message.AddBytes(messageCode);
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="externalMessage">Messaeg to copy.</param>
		public PCADLMessage(IMessage externalMessage)
		{
			// The copy starts with valid false until Validate() or AddChecksum() runs.
			message = new StdMessage(externalMessage);
		}

		/// <summary>
		/// MessageCode.
		/// </summary>
		protected PCADLMessage(byte messageCode, string commandType)
		{
			// Same frame start as the public constructor; only the description prefix differs.
			message = new StdMessage(commandType + " 0x" + messageCode.ToString("x2"));
			message.AddBytes(SOH);
			message.AddBytes(messageCode);
		}

		/// <summary>
		/// MessageCode, with optional arguments.
		/// </summary>
		/// <param name="messageCode">Message code.</param>
		/// <param name="args">Optional arguments.</param>
		public PCADLMessage(byte messageCode, params byte[] args)
			:this(messageCode)
		{
			message.AddBytes(args);
		}

		/// <summary>
		/// MessageCode, with optional arguments.
		/// </summary>
		/// <param name="messageCode">Message code.</param>
		/// <param name="args">Optional arguments.</param>
		public PCADLMessage(byte messageCode, params short[] args)
			:this(messageCode)
		{
			// Shorts are added big-endian through AddShorts.
			AddShorts(args);
		}

		/// <summary>
		/// MessageCode, with optional arguments.
		/// </summary>
		/// <param name="messageCode">Message code.</param>
		/// <param name="args">Optional arguments.</param>
		public PCADLMessage(byte messageCode, params int[] args)
			:this(messageCode)
		{
			AddInts(args);
		}

		/// <summary>
		/// Adds the specified bytes to the message payload.
		/// </summary>
		/// <param name="bytes">Bytes to be added</param>
		public void AddBytes(params byte[] bytes)
		{
			message.AddBytes(bytes);
		}

		/// <summary>
		/// Adds the specified shorts to the message payload.
		/// </summary>
		/// <param name="shorts">Shorts to be added</param>
		public void AddShorts(params short[] shorts)
		{
			// Step 0: Create a temporary store
			byte[] content = new byte[2 * shorts.Length];

			// Step 1: Take shorts appart, convert to bytes and store in big endian byte array
			for (int index = 0; index < shorts.Length; index++)
			{
				// zero-out bytes of interest
				short val = shorts[index];

				// calculate store offset
				int offset = 2 * index;
				// store bytes
				content[offset] = (byte)((val & 0xFF00) >> 8);
				// The mask keeps bits 8 to 15 even for negative values. For example, -2 (0xFFFE)
				// is stored as FF FE.
				content[offset + 1] = (byte)(val & 0xFF);
			}

			// Step 2: Put temporary store in message
			message.AddBytes(content);
		}

		/// <summary>
		/// Adds the specified ints to the message payload.
		/// </summary>
		/// <param name="ints">Integers to be added</param>
		public void AddInts(params int[] ints)
		{
			// Step 0: Create a temporary store
			byte[] content = new byte[4 * ints.Length];

			// Step 1: Take ints appart, convert to bytes and store in big endian byte array
			for (int index = 0; index < ints.Length; index++)
			{
				// zero-out bytes of interest
				int val = ints[index];

				// calculate store offset
				int offset = 4 * index;
				// store bytes
				content[offset] = (byte)((val & 0xFF000000) >> 24);
				// The remaining bytes follow in descending significance. For example, 0x12345678
				// is stored as 12 34 56 78, and -1 as FF FF FF FF.
				content[offset + 1] = (byte)((val & 0x00FF0000) >> 16);
				content[offset + 2] = (byte)((val & 0x0000FF00) >> 8);
				content[offset + 3] = (byte)((val & 0x000000FF));
			}

			// Step 2: Put temporary store in message
			message.AddBytes(content);
		}

		/// <summary>
		/// Adds a checksum to the current contents of the message.
		/// </summary>
		public void AddChecksum()
		{
			// Step 1: Determine sum of payload+header
			int sum = 0;
			// Sums from index 1, skipping SOH, and appends the one's complement of the low byte.
			// For example, PROGRAM alone: sum 0x1E gives checksum 0xE1. Call it once, after the
			// last argument, because a second call would include the first checksum.
			for (int i = 1; i < message.Content.Length; i++)
				sum += message.Content[i];

			// Step 2: Create one's complement
			message.AddBytes(Convert.ToByte(~sum & 0xFF));

			// Done
			valid = true;
		}

		/// <summary>
		/// Validates the checksum.
		/// </summary>
		public void Validate()
		{
			// Step 1: Compare sum of payload with checksum
			int sum = 0;
			// Mirrors AddChecksum, excluding SOH at index 0 and the trailing checksum byte.
			for (int i = 1; i < (message.Content.Length - 1); i++)
				sum += message.Content[i];

			// Step 2: Truncate the sum to a byte and extract the checksum term
			byte sum1 = (byte)(sum & 0xFF);
			// The last byte is taken as the checksum, so the frame must already be complete. A
			// mismatch sets valid to false.
			byte cmd1 = message.Content[message.Content.Length - 1];

			// op: Validate
			valid = (byte)~sum1 == cmd1;
		}

		/// <summary>
		/// The command code, i.e. byte at index 1 (after the &lt;SOH&gt; marker.
		/// </summary>
		public byte MessageCode
		{
			get { return message.Content[codeOffset]; }
		}

		/// <summary>
		/// The payload of the message.
		/// </summary>
		public Bytes Payload
		{
			// Length comes from PCADLCode's table with subcode 0, and codes not in the table give
			// length 0. For sub-coded responses use GetPayload.
			get { return message.Content.SubBytes(payloadOffset, PCADLCode.PayloadSize(MessageCode)); }
		}

		/// <summary>
		/// The payload of the message.
		/// </summary>
		public Bytes GetPayload(byte subCommand)
		{
			// Example: response 0xF0 with subcode 0x12 gives 9 bytes from offset 2.
			return message.Content.SubBytes(payloadOffset, PCADLCode.PayloadSize(MessageCode, subCommand));
		}

		/// <summary>
		/// Convenience function returning the byte at the relative offset 0 
		/// transparently starting at the (relative) payloadOffset.
		/// </summary>
		/// <param name="offset">Where to look for the byte.</param>
		/// <returns>Byte at payloadOffset + relative offset.</returns>
		public byte ByteAt(int offset)
		{
			// The offset is relative to the payload, so 0 means Content[2].
			int offs = offset + payloadOffset;
			return message.Content[offs];
		}

		/// <summary>
		/// Returns the first two bytes at the message payload starting at the relative offset as
		/// a big-endian short value.
		/// </summary>
		/// <param name="offset">Where to look for the short.</param>
		/// <returns>Short value at payloadOffset + relative offset.</returns>
		public short DecodeShort(int offset)
		{
			int offs = offset + payloadOffset;

			// The high byte is shifted as an int, then cast to short. Example: FF FE gives -256 |
			// 254 = -2. lo is 0 to 255, so it adds no sign bits.
			short hi = (short)(message.Content[offs] << 8);
			short lo = message.Content[offs+1];
			return (short)(hi | lo);
		}

		/// <summary>
		/// Returns the first four bytes at the message payload starting at the relative offset as
		/// a big-endian integer value.
		/// </summary>
		/// <param name="offset">Where to look for the int.</param>
		/// <returns>Integer value at payloadOffset + relative offset.</returns>
		public int DecodeInt(int offset)
		{
			int offs = offset + payloadOffset;

			// The top byte lands in the sign bit. Example: 80 00 00 01 gives int.MinValue + 1.
			int msb = message.Content[offs] << 24;
			int mb = message.Content[offs+1] << 16;
			int lb = message.Content[offs+2] << 8;
			int lsb = message.Content[offs+3];

			return (lsb | lb | mb | msb);
		}

		#region IMessage Members

		/// <summary>
		/// Returns true iff the checksum validates the message.
		/// </summary>
		public bool IsValid
		{
			// Stays false until AddChecksum or Validate sets it.
			get { return valid; }
		}

		/// <summary>
		/// Description of the message.
		/// </summary>
		public string Description
		{
			get { return message.Description; }
		}

		/// <summary>
		/// Content of message.
		/// </summary>
		public Bytes Content
		{
			get { return message.Content; }
		}

		/// <summary>
		/// Timestamp of message creation...
		/// </summary>
		public DateTime TimeStamp
		{
			get { return message.TimeStamp; }
		}

		#endregion

		#region Object Overrides

		/// <summary>
		/// Convenience - message in HEX notation and optional description.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return message.ToString();
		}

		#endregion

	}
}
