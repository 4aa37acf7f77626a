/*
 * Base for L-band messages sent as bytes: a wrapped StdMessage header, followed by fields that a
 * subclass adds through three virtual hooks. Encode and Decode wrap a Bytes buffer in a stream
 * with PC byte order. WriteTo and ReadFrom then handle the header before calling the subclass
 * hook. The description, timestamp, content and validity properties pass straight through to the
 * header.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;

using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
	internal class RemoteLBandMessage : ILBandMessage
	{
		protected StdMessage message;

		protected RemoteLBandMessage()
		{
			message = new StdMessage("Remoted message");
		}

		protected RemoteLBandMessage(IMessage message)
		{
			this.message = new StdMessage(message);
		}

		/// <summary>
		/// These defaults add no bytes and accept any read, so a message with no subclass fields
		/// encodes only its header.
		/// </summary>
		protected virtual int SubclassBytesRequired
		{
			get { return 0; }
		}
		protected virtual bool SubclassReadFrom(BinaryReader reader)
		{
			return true;
		}
		protected virtual void SubclassWriteTo(BinaryWriter writer)
		{
		}

		#region Lorlerix.API.Device.IMessage members

		public int BytesRequired
		{
			get { return message.BytesRequired + SubclassBytesRequired ; }
		}

		public bool Decode(Bytes bytes)
		{
			Stream reader = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(reader, ByteOrder.PC);
			return ReadFrom(r);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;

			Stream writer = new BytesWriter(bytes);
			OrderedBinaryWriter w = new OrderedBinaryWriter(writer, ByteOrder.PC);
			WriteTo(w);

			return bytes;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			// The subclass fields are read only after a good header. A failing subclass read is
			// swallowed and sets ok to false.
			bool ok = message.ReadFrom(reader);
			if(ok)
			{
				try
				{
					ok = SubclassReadFrom(reader);
				}
				catch(Exception)
				{
					ok = false;
				}
			}
			return ok;
		}

		/// <summary>
		/// Any exception from the header or subclass write is caught here, so Encode then returns
		/// whatever bytes were written up to that point, with no error shown.
		/// </summary>
		public void WriteTo(BinaryWriter writer)
		{
			try
			{
				message.WriteTo(writer);
				SubclassWriteTo(writer) ;
			}
			catch(Exception)
			{
			}
		}

		public string Description
		{
			get { return message.Description; }
		}

		public DateTime TimeStamp
		{
			get { return message.TimeStamp; }
		}

		public Bytes Content
		{
			get { return message.Content; }
		}

		public bool IsValid
		{
			get { return message.IsValid; }
		}

		#endregion

	}
}
