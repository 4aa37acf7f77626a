/*
 * Rebuilds telegrams from a byte stream one byte at a time, as a state machine. It first hunts for
 * the two start bytes and collects and checks a HeaderLen-byte header. It then collects the body
 * block by block, checking each block's trailing checksum before copying its data into the
 * telegram. Each AddByte call reports progress as a Status. A completed telegram raises
 * TelegramReceived and stays readable through Telegram. Any failed check resets the state, empties
 * the telegram and restarts the search.
 */
using System;

namespace IXMETRA.IO
{
	public class TelegramDecoder
	{
		public enum Status { Searching, TestHeader, GoodHeader, FailedHeader,
							 TestBody,   GoodBody,  FailedBody, CompleteTelegram };

		// Events and Thier Delegates
		public event TelegramHandler TelegramReceived;

		/// <summary>
		/// Handlers receive the decoder's own telegram, which the next start byte empties, so they
		/// must copy anything they keep.
		/// </summary>
		protected void OnTelegramReceived() { OnTelegramReceived(telegram); }

		public void OnTelegramReceived(Telegram teleOut)
		{
			if(TelegramReceived!=null) TelegramReceived(teleOut);
		}

		/// <summary>
		/// index counts header bytes, then body bytes received plus the current block's two
		/// checksum bytes. nextCRC is the cumulative body offset where the next intermediate block
		/// ends. nInterval stays the count of intermediate blocks until the last one is passed,
		/// then becomes 0.
		/// </summary>
		private int        index;
		private bool       inBody;
		private int        length;
		private int        nInterval;
		private int        nextCRC;
		private Bytes      header;
		private Bytes      body;
		private Telegram   telegram;

		public TelegramDecoder()
		{
			header   = new Bytes();
			body     = new Bytes();
			telegram = new Telegram();

			header.Reserve(Telegram.HeaderLen);
			// Room for the largest block, CRCInterval+CRCExtra data bytes, plus its checksum.
			body.Reserve(Telegram.CRCInterval + Telegram.CRCExtra + 2);

			Reset();
		}

		public void Reset() { SuccessReset(); telegram.Empty(); }

		public void AddBytes(Bytes bytes)
		{
			foreach(byte ch in bytes) AddByte(ch);
		}

		public Status AddByte(byte ch)
		{
			if(!inBody)
			{
				Status status = AddHeaderByte(ch);
				if(status==Status.GoodHeader)
				{
					// A zero-length body completes the telegram at the header.
					if(length==0)
					{
						OnTelegramReceived();
						SuccessReset();
						return Status.CompleteTelegram;
					}
					inBody = true;
					index  = 0;
				}
				return status;
			}
			return AddBodyByte(ch);
		}

		public Telegram Telegram { get { return telegram; } }


			// =====================================================================
			//                       Internal Methods
			// =====================================================================


		private void SuccessReset()
		{
			index     = 0;
			inBody    = false;
			length    = 0;
			nInterval = 0;
			nextCRC   = 0;
			header.Empty();
			body.Empty();
		}

		private Status AddHeaderByte(byte ch)
		{
			switch(index)
			{
				// Non-start bytes are skipped while searching; a start byte clears the previous
				// telegram.
				case 0:	if(ch != Telegram.First)                return Status.Searching;
						telegram.Empty();
						index++; header.Add(ch);   return Status.TestHeader;
				// A wrong second byte resets the search, and that byte is not retried as a new
				// start byte.
				case 1:	if(ch != Telegram.Second) { Reset(); return Status.FailedHeader; }
						index++; header.Add(ch);   return Status.TestHeader;
				default:
						index++; header.Add(ch);
						if(index != Telegram.HeaderLen) return Status.TestHeader;
						if(! Telegram.Checksum.Assert(header)) { Reset(); return Status.FailedHeader; }
						using(BytesReader br = new BytesReader(header))
						using(OrderedBinaryReader br_ = new OrderedBinaryReader(br, Telegram.Order))
						{
							byte one, two, three;
							try
							{
								// Skip first two
								br_.ReadByte();
								br_.ReadByte();
								one   = br_.ReadByte();
								two   = br_.ReadByte();
								three = br_.ReadByte();
								length  = br_.ReadIntAsShort();
							}
							catch(Exception) { Reset(); return Status.FailedHeader; }
							telegram.SetHeader(one, two, three);
							telegram.Reserve(length);
							// Example: length 250 gives NmrCRC 3, so two intermediate blocks end
							// at 100 and 200. With only one block, nextCRC is just the length.
							nInterval = Telegram.NmrCRC(length) - 1;
							nextCRC   = nInterval > 0 ? Telegram.CRCInterval : length;
						}
						return Status.GoodHeader;
			}
		}

		private Status AddBodyByte(byte ch)
		{
			index++;
			body.Add(ch);
			// Trace for length 250: index reaches 102 at the first checksum, then drops back to
			// 100 with nextCRC 200. After the second checksum, nextCRC 300 exceeds 2*100, so
			// nInterval becomes 0 and the last block ends at index 252 = length+2.
			bool needCRC = nInterval > 0  &&  index == nextCRC + 2;
			if(!needCRC && index < length+2) return Status.TestBody;

			if(! Telegram.Checksum.Assert(body))
			{
				Reset();
				return Status.FailedBody;
			}

			// Ignore the last 2, as they are the check...
			telegram.Add(body.Data, 0, body.Length-2);
			if(needCRC)
			{
				body.Reset();
				index   -= 2;
				nextCRC += Telegram.CRCInterval;
				if(nextCRC > nInterval*Telegram.CRCInterval) nInterval = 0;
				return Status.GoodBody;
			}

			OnTelegramReceived();
			SuccessReset();
			return Status.CompleteTelegram;
		}

	}
}
