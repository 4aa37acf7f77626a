using System;
using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
	/// <summary>
	/// Wrapper around byte block data for packet types
	/// </summary>
	public class DMPacket
	{
		/// <summary>
		/// Message ID
		/// </summary>
		public int MID { get { return mID; } }
		int mID;
		Bytes body;
		/// <summary>
		/// Convenience access to the block data
		/// </summary>
		public Bytes Body { get { return body; } }

		/// <summary>
		/// Packet for transmitting
		/// </summary>
		/// <param name="mid">id of packet</param>
		/// <param name="body">block data</param>
		/// <returns></returns>
		public static DMPacket Create(int mid,Bytes body)
		{
			DMPacket packet = new DMPacket(mid);
			packet.body.Add(body);
			return packet;
		}

		/// <summary>
		/// Produces a packet from received data. Assumption is that it is correctly terminated and framed.
		/// </summary>
		/// <param name="encoded">framed and protected data</param>
		/// <returns>null if bad, or a valid packet</returns>
		public static DMPacket Create(Bytes encoded)
		{
			DMPacket packet = null;
			if ( encoded != null )
			{
				packet = new DMPacket(-1);
				try
				{
					BytesReader source = new BytesReader(encoded);
					OrderedBinaryReader parser = new OrderedBinaryReader(source,ByteOrder.PC);

					// make sure the header and terminal are valid
					Byte[] header = parser.ReadBytes(2);
					// A frame must start with the two bytes '@','b'; anything else is rejected as
					// null.
					if ( header[0]!=(Byte)'@' || header[1]!=(Byte)'b' ) return null;

					Byte mid = parser.ReadByte();
					packet.mID = mid;

					// get and validate the block chained data
					int length = parser.ReadUInt16();
					packet.body.Append(parser.ReadBytes(length));

					CRC32 checker = new CRC32();
					UInt32 crc = checker.TransmissionUnprotect(packet.body);
					// Only Solution and Almanac packets carry a trailing CRC; others are accepted
					// without one.
					if ( (packet.mID==(int)DMMID.Solution||packet.mID==(int)DMMID.Almanac) && crc != parser.ReadUInt32() )
					{
						// when we have a checksum error, we're left with a stream where we are at the start of next StopAndGo 'chunk'.
						packet.mID = -1;
						packet.body.Clear();
					}
				}
				catch ( Exception e )
				{
					// this is likely to be an error from the bytes wrapper. Can't read past the end of the array. discard packet deemd to be invalid.
					packet.mID = -1;
					packet.body.Clear();
				}
			}
			return packet;
		}

		internal DMPacket ( int mid )
		{
			mID = mid;
			body = new Bytes();
		}

		/// <summary>
		/// Protect and frame packet. Its a composite of ID, length, and (optional) CRC.
		/// </summary>
		/// <returns></returns>
		public Bytes Encode()
		{
			string source = String.Format("@b");

			Bytes result = Bytes.From(source.ToCharArray());
			result.Add(new byte[] {(byte) mID } ); 

			// block the body with total length and protect it
			Bytes temp = new Bytes();
			temp.Add(body);
			CRC32 checker = new CRC32();
			checker.TransmissionProtect(temp);
			BytesWriter writer = new BytesWriter();
			OrderedBinaryWriter orderedWriter = new OrderedBinaryWriter(writer,ByteOrder.PC);
			// Length field counts the body plus four bytes, e.g. a 100-byte body writes 104.
			orderedWriter.Write((ushort)(body.Count+2+2));
			result.Add(writer.Bytes);
			result.Add(temp);

			// master block chain requires a crc, other messages do not
			if ( mID==(int)DMMID.Solution || mID ==(int)DMMID.Almanac || mID == 0x35 )
			{
				writer.Clear();
				orderedWriter.Write(checker.Check(body));
				result.Add(writer.Bytes);
			}
			return result;
		}
	}

	/// <summary>
	/// Handler for callbacks when a packet receipt is triggered
	/// </summary>
	/// <param name="packet"></param>
	public delegate void DMPacketHandler(DMPacket packet);

	/// <summary>
	/// Main packet handler to parse for certain messages (eg solutions)
	/// </summary>
	public class DMPacketParser
	{
		/// <summary>
		/// Callback interface for received packets
		/// </summary>
		public event DMPacketHandler OnPacket;

		delegate int PacketTerminalHandler ( Bytes bytes );

		Bytes    cache;
		DMPacket current;

		/// <summary>
		/// Default constructor
		/// </summary>
		public DMPacketParser()
		{
			cache = new Bytes();
			current = null;
		}

		/// <summary>
		/// Adds new bytes to the stream, stack a few packets at a time, then callback the delegate registered
		/// </summary>
		/// <param name="data">source of new packets</param>
		public void Parse ( Bytes data )
		{
			// Bytes accumulate across calls so a packet split over several reads is completed
			// later.
			cache.Add(data);
			while ( !DecodeHuge(cache) ) ;
		}

		bool DecodeHuge ( Bytes bytes )
		{
			// Each pass starts scanning at offset 0; consumed bytes are removed after each pass
			// before the next.
			exit = false;
			nextOffset = 0;
			Start(0,bytes);
			if ( -1 != nextOffset && !exit )
			{
				// Drops everything up to and including nextOffset, so a rejected '@' is skipped
				// and the scan advances.
				bytes.Remove((uint)(nextOffset+1));
			}
			return exit;
		}

		int nextOffset = -1;
		bool exit;

		void Start(int location,Bytes data)
		{
			// Frames are located by searching for '@'; with none in the buffer the loop stops
			// until more data arrives.
			int start = data.IndexOf(new Byte[] { (Byte)'@' } ,location);
			if ( start >=0 )
			{
			    nextOffset = start;
			    if ( Header(data,start,start+1) )
				    Packet(start,data,PacketTerminal);
			}
			else
				exit = true;
		}

		int PacketTerminal ( Bytes bytes )
		{
			int result = -1;
			// Solution packets end in a four-byte little-endian CRC over the body; all others end
			// in a newline.
			if ( current!=null && current.MID==(int)DMMID.Solution )
			{
				// we want a CRC terminal. If there are enough bytes, read the last bytes and compare with calculated
				if ( bytes.Count>3 )
				{
					int end = bytes.Count-4;

					BytesReader crcReader = new BytesReader(bytes.GetRange((uint)end,(uint)(4)));
					OrderedBinaryReader crcCheck = new OrderedBinaryReader(crcReader,ByteOrder.PC);
					UInt32 receivedCRC = crcCheck.ReadUInt32();
					Bytes data = current.Body;
					CRC32 crc = new CRC32();
					UInt32 calculatedCRC = crc.Check(data);
					if ( calculatedCRC == receivedCRC )
					{
						// ok we have a valid packet, store it, remove from buffer, keep searching
						result = 4;
					}
					else
						current = null; // looks like a one bit error, just kill it
				}
			}
			else
			{
				// we want a crc free terminal. There should be at least 1 byte to found, and it must be a 'newline'
				if ( bytes.Count>0 )
				{
					BytesReader crcReader = new BytesReader(bytes.GetRange(0,1));
					OrderedBinaryReader crcCheck = new OrderedBinaryReader(crcReader,ByteOrder.PC);
					Byte terminal = crcCheck.ReadByte();
					if ( terminal==(Byte)'\n' ) result = 1;
				}
			}
			return result;
		}

		// if we return false then there were not enough bytes to complete the header and we need more data
		bool Header(Bytes data,int start,int location)
		{
			bool result = false;
			try
			{
				// The header needs 18 bytes ('b', the MID and 16 body bytes) before a packet is
				// started; fewer means wait for more data.
				if ( data.Count >= (uint)(location+4*4+2) )
				{
					BytesReader source = new BytesReader(data.GetRange((uint)location,(uint)(4*4+2)));
					OrderedBinaryReader parser = new OrderedBinaryReader(source,ByteOrder.PC);

					if ( parser.ReadChar() == 'b' )
					{
						current = new DMPacket(parser.ReadByte());
						current.Body.Add(parser.ReadBytes(4*4));
						result = true;
					}
					else
						nextOffset = location; // byte check fail, this packet header is bad, abandon
				}
				else
					exit = true;
			}
			catch ( Exception e )
			{
			}
			return result;
		}

		void Packet ( int location, Bytes data, PacketTerminalHandler terminal )
		{
			int actual = 0;
			if ( current!=null && data.Count > location )
			{
				if ( terminal != null )
				{
					Bytes block = new Bytes();
					if ( -1 != (actual = terminal(block) ) )
					{
						// Advances past the packet by its block plus four bytes before the next
						// scan.
						nextOffset = location + block.Count+4;
						current.Body.Add(block);
						if ( OnPacket != null ) OnPacket(current);
					}
					else
						exit = true; // did not find enough for packet, but we have MID, so keep collecting
				}
			}
			else
				exit = true; // there are no bytes available, wait for more data
			return;
		}
	}
}
