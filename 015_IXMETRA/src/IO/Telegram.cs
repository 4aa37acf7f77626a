/*
 * Holds a message made of a three-level numeric header and an optional byte body, and turns it
 * into a framed byte stream. Encode writes two fixed start bytes, the three header levels, the
 * body length and a header checksum. It then writes the body in CRCInterval-sized blocks, each
 * followed by its own checksum. TelegramDecoder reverses this, and CreateFromBytes drives it. The
 * static settings are shared by every telegram and by the decoder, so both sides read the same
 * values. The body is created on first use by the writers and appenders.
 */
using System;
using System.IO;

namespace IXMETRA.IO
{
	public class Telegram
	{
		/// <summary>
		/// Value type holding the three header levels. A constructor or Set given fewer values
		/// zeroes the rest, so Header(5) equals Header(5,0,0) under IsTheSameAs. Head hands out a
		/// copy, so calling Set on it leaves the telegram unchanged.
		/// </summary>
		public          struct            Header
		{
			public int one;
			public int two;
			public int three;

			public Header(int _one) { one = _one; two = 0; three = 0; }
			public Header(int _one, int _two) { one = _one; two = _two; three = 0; }
			public Header(int _one, int _two, int _three) { one = _one; two = _two; three = _three; }

			public void Set(int _one) { one = _one; two = 0; three = 0; }
			public void Set(int _one, int _two) { one = _one; two = _two; three = 0; }
			public void Set(int _one, int _two, int _three) { one = _one; two = _two; three = _three; }
			public bool IsTheSameAs(Header head) { return one==head.one && two==head.two && three==head.three; }
			public int One { get { return one; } }
			public int Two { get { return two; } }
			public int Three { get { return three; } }
			public override string ToString() { return String.Format("{0}.{1}.{2}", one, two, three); }
		}


		/// <summary>
		/// Fixed start bytes that open every encoded telegram; the decoder hunts for First and then
		/// requires Second.
		/// </summary>
		public const byte First  = 0x40; 
		public const byte Second = 0xA9;

		/// <summary>
		/// HeaderLen covers the two start bytes, three level bytes, the two-byte length and the
		/// header checksum. A tail of up to CRCExtra bytes rides in the last block instead of
		/// getting its own checksum; see NmrCRC.
		/// </summary>
		public static int   HeaderLen       =   9;
		public static int   CRCExtra        =  20;
		public static int   CRCInterval     = 100;
		/// <summary>
		/// These are static and mutable, so changing Checksum or Order alters every later Encode
		/// and every decoder at once.
		/// </summary>
		public static CRC   Checksum        = CRC.X25;
		public static ByteOrder Order       = ByteOrder.PC;

		private Header header;
		private Bytes    body;

		/// <summary>
		/// header is a field, so Set alters it in place; the default constructor leaves all three
		/// levels at zero and body null.
		/// </summary>
		public Telegram() { }
		public Telegram(int one) { header.Set(one); }
		public Telegram(int one, int two) { header.Set(one, two); }
		public Telegram(int one, int two, int three) { header.Set(one, two, three); }
		public Telegram(Header _header) { header = _header; }
		public Telegram(Header _header, Bytes _body) { header = _header; SetBody(_body); }

		public int One   { get { return header.One;   } }
		public int Two   { get { return header.Two;   } }
		public int Three { get { return header.Three; } }


		public override string ToString()
		{
			if(body==null) return header.ToString();
			return String.Format("{0} : {1}", header, body);
		}
			// =====================================================================
			//                          Setters
			// =====================================================================


		public void SetHeader(int one) { header.Set(one); }
		public void SetHeader(int one, int two) { header.Set(one, two); }
		public void SetHeader(int one, int two, int three) { header.Set(one, two, three); }

		/// <summary>
		/// Copies the bytes rather than keeping the reference. Null or empty input empties an
		/// existing body but keeps the buffer, so Body stays non-null. Otherwise an existing body
		/// is sized to the new length and emptied before the copy.
		/// </summary>
		public void SetBody(Bytes bytes)
		{
			if(bytes==null || bytes.IsEmpty)
			{
				if(body!=null) body.Empty();
				return;
			}
			if(body==null) body = new Bytes();
			else { body.Capacity = bytes.Length; body.Empty(); }
			body.Add(bytes);
		}

		public void SetBody(IFlattenable flatter)
		{
			using(BinaryWriter bw = GetWriter(flatter.BytesRequired))
			{
				flatter.WriteTo(bw);
			}
		}

		/// <summary>
		/// Creates the body if needed and sets its capacity. The writer wraps body itself and uses
		/// the static Order, and the caller disposes it, as SetBody(IFlattenable) does with using.
		/// </summary>
		public BinaryWriter GetWriter(int capacity)
		{
			if(body==null) body = new Bytes();
			body.Capacity = capacity;
			BytesWriter bw = new BytesWriter(body);
			return new OrderedBinaryWriter(bw, Order);
		}

		public BinaryReader GetReader()
		{
			// Wraps the current body in a reader with the same static Order that GetWriter writes
			// in.
			BytesReader br  = new BytesReader(body);
			return new OrderedBinaryReader(br, Order);
		}

			// =====================================================================
			//                          Appenders
			// =====================================================================

		public void Reset() { body = null; }

		/// <summary>
		/// Unlike Reset, which drops the body so Body and CreateReader return null, this keeps the
		/// buffer and only clears its contents.
		/// </summary>
		public void Empty() { if(body!=null) body.Empty(); }

		public void ReserveExtra(int atLeast) { AssuredBody.ReserveExtra(atLeast); }

		public void Reserve(int atLeast) { AssuredBody.Reserve(atLeast); }

		public void Add(byte ch) { AssuredBody.Add(ch); }

		public void Add(Bytes bytes) { AssuredBody.Add(bytes); }

		public void Add(byte[] data)  { AssuredBody.Add(data, 0, -1); }

		public void Add(byte[] data, int start, int length) { AssuredBody.Add(data, start, length); }

			// =====================================================================
			//                          Getters
			// =====================================================================

		public IXMETRA.IO.Telegram.Header Head { get { return header; } }

		public Bytes Body { get { return body; } }

		/// <summary>
		/// Example: a 250-byte body needs three checksums (see NmrCRC), giving 9 + 250 + 6 = 265
		/// bytes; an empty body gives just HeaderLen.
		/// </summary>
		public int EncodedLength { get { return HeaderLen+BodyEncodeLength; } }


		public void Encode(Bytes bytes)
		{
			// Clean off whatever is in bytes and pre-load enough room
			bytes.Empty();
			bytes.Reserve(EncodedLength);

			using(BytesWriter bw = new BytesWriter(bytes))
			{
				using(OrderedBinaryWriter obw = new OrderedBinaryWriter(bw, Order))
				{
					obw.WriteByte(First);
					obw.WriteByte(Second);
					// The decoder reads each level back with ReadByte, so levels travel as single
					// bytes.
					obw.WriteByte(header.one);
					obw.WriteByte(header.two);
					obw.WriteByte(header.three);
					int len = BodyLength;
					obw.WriteIntAsShort( BodyLength );

					// Add the header and its CRC
					Checksum.CalcAndAppendTo(bytes);

					// Then step through the body
					if(len==0) return;

					int start = 0;
					// k counts the checksummed blocks still to write. Every block but the last is
					// exactly CRCInterval bytes, and the last takes what remains, up to
					// CRCInterval+CRCExtra. For a 250-byte body k starts at 3, giving blocks of
					// 100, 100 and 50.
					int k     = NmrCRC(len);
					for( ; k>1; k--)
					{
						// Add block and its checksum while k>1
						bytes.Add(body.Data, start, CRCInterval);
						Checksum.AppendTo( Checksum.Calculate(body, start, start+CRCInterval), bytes );
						start += CRCInterval;
					}
					// On the last, CRCExtra is included if applicable
					bytes.Add(body.Data, start, body.Length-start);
					Checksum.AppendTo( Checksum.Calculate(body, start, -1), bytes );
				}
			}
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			Encode(bytes);
			return bytes;
		}

		/// <summary>
		/// Only the status after the last byte counts, so the input must end exactly on a complete
		/// telegram. Empty input, or trailing bytes after a complete telegram, gives null. The
		/// result is the decoder's own instance.
		/// </summary>
		public static Telegram CreateFromBytes(Bytes bytes)
		{
			TelegramDecoder decoder = new TelegramDecoder();
			TelegramDecoder.Status status = TelegramDecoder.Status.FailedHeader;
			foreach(byte ch in bytes) status = decoder.AddByte(ch);
			if(status!=TelegramDecoder.Status.CompleteTelegram) return null;
			return decoder.Telegram;
		}

		/// <summary>
		/// Each access builds a new reader or writer, and Writer resets the body capacity to 100
		/// every time.
		/// </summary>
		public OrderedBinaryReader Reader { get { return CreateReader(); } }
		public OrderedBinaryWriter Writer { get { return CreateWriter(100); } }

		/// <summary>
		/// Unlike GetWriter, this passes no ByteOrder. A non-positive capacity leaves the current
		/// capacity as it is.
		/// </summary>
		public OrderedBinaryWriter CreateWriter(int capacity)
		{
			if(body==null) body = new Bytes();
			if(capacity>0) body.Capacity = capacity;
			BytesWriter bw = new BytesWriter(body);
			return new OrderedBinaryWriter(bw);
		}

		public OrderedBinaryReader CreateReader()
		{
			// Returns null when no body exists, for example after Reset.
			if(body==null) return null;
			BytesReader br = new BytesReader(body);
			return new OrderedBinaryReader(br);
		}


		/// <summary>
		/// Returns how many checksummed blocks a body of this length is split into. Example: 120
		/// gives (99/100)+1 = 1, while 121 gives (100/100)+1 = 2, that is blocks of 100 and 21.
		/// Zero also returns 1, so callers handle an empty body before calling this.
		/// </summary>
		public static int NmrCRC(int bodyLength)
		{
			if(bodyLength <= CRCExtra) return 1;
			bodyLength -= CRCExtra;
			return (((bodyLength-1) / CRCInterval) + 1);
		}

			// =====================================================================
			//                       Internal Methods
			// =====================================================================
		private Bytes AssuredBody
		{
			get
			{
				// Creates the body on first use so the appenders never see null.
				if(body!=null) return body;
				body = new Bytes();
				return body;
			}
		}

		private int BodyLength
		{
			get { return (body==null) ? 0 : body.Length; }
		}

		private int BodyEncodeLength
		{
			get 
			{
				// Each block adds two checksum bytes, matching the two the decoder strips per
				// block.
				int bodyLength = BodyLength;
				if(bodyLength==0) return 0;

				int n                  = NmrCRC(BodyLength);
				int encodedBodyLength  = bodyLength + 2*n;
				return                 encodedBodyLength;
			}
		}
		

	}
}
