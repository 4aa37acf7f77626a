/*
 * Holds one subsystem error (type text, numeric code, message and time) and converts it to and
 * from a binary form. Encode and Decode wrap WriteTo and ReadFrom over a byte buffer in PC byte
 * order, and the reader constructor calls ReadFrom directly. The wire order is type string,
 * message string, 32-bit code, then the time as a 64-bit UTC file time, and BytesRequired sums
 * those same four parts.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	public class SubsystemErrorRecord : ISubsystemError
	{
		#region IFlattenable Members
		/// <summary>
		/// Construct from a byte array
		/// </summary>
		/// <param name="reader"></param>
		public SubsystemErrorRecord(BinaryReader reader)
		{
			ReadFrom(reader);
		}
		/// <summary>
		/// Construct from existing object
		/// </summary>
		/// <param name="error"></param>
		public SubsystemErrorRecord(ISubsystemError error)
		{
			Set(error.Type, error.ErrorCode, error.Message, error.TimeStamp);
		}
		/// <param name="type"></param>
		/// <param name="errorCode"></param>
		/// <param name="message"></param>
		/// <param name="timeStamp"></param>
		public SubsystemErrorRecord(string type, int errorCode, string message, DateTime timeStamp)
		{
			Set(type, errorCode, message, timeStamp);
		}

		/// <param name="type"></param>
		/// <param name="errorCode"></param>
		/// <param name="message"></param>
		/// <param name="timeStamp"></param>
		public void Set(string type, int errorCode, string message, DateTime timeStamp)
		{
			Type = type;
			ErrorCode = errorCode;
			Message = message;
			TimeStamp = timeStamp;
		}
		/// <summary>
		/// Construct from existing object
		/// </summary>
		/// <param name="report"></param>
		public SubsystemErrorRecord(IEventReport report)
		{
			// When the report has no subsystem error, every property keeps its default: null
			// strings, code 0 and DateTime.MinValue.
			if (report.SubsystemError != null)
			{
				Type = report.SubsystemError.Type;
				ErrorCode = report.SubsystemError.ErrorCode;
				Message = report.SubsystemError.Message;
				TimeStamp = report.SubsystemError.TimeStamp;
			}
		}
		#endregion
		/// <returns></returns>
		public string GetDescription()
		{
			return "Description";
		}
		#region ISubsystemError Members

		public string Type { get; set; }
		public int ErrorCode { get; set; }
		public string Message { get; set; }
		public DateTime TimeStamp { get; set; }

		#endregion
		#region IFlattenable Members

		public int BytesRequired
		{
			get
			{
				int bytes = 0;
				bytes += Bytes.BytesRequiredForString(Type);
				// 4 bytes for the Int32 error code and 8 for the Int64 file time that WriteTo
				// writes.
				bytes += 4;
				bytes += 8;
				bytes += Bytes.BytesRequiredForString(Message);
				return bytes;
			}
		}
		/// <param name="bytes"></param>
		/// <returns></returns>
		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(s, IXMETRA.ByteOrder.PC);
			return ReadFrom(reader);
		}
		/// <returns></returns>
		public IXMETRA.IO.Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(s, IXMETRA.ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		/// <param name="reader"></param>
		/// <returns></returns>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				IXMETRA.IO.Bytes type = new Bytes();
				if (!type.ReadFrom(reader))
				{
					return false;
				}
				IXMETRA.IO.Bytes message = new Bytes();
				if (!message.ReadFrom(reader))
				{
					return false;
				}
				// Both strings are read before any property is assigned, so a failure on either
				// leaves the record unchanged. A failure on the code or the time after this point
				// leaves only Type changed.
				Type = type.DirectString();
				ErrorCode = reader.ReadInt32();
				Message = message.DirectString();
				// FromFileTimeUtc returns a UTC value, so a local time written by WriteTo reads
				// back as its UTC equivalent.
				TimeStamp = DateTime.FromFileTimeUtc(reader.ReadInt64());
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}
		/// <param name="writer"></param>
		public void WriteTo(BinaryWriter writer)
		{
			IXMETRA.IO.Bytes type = new Bytes(Type);
			IXMETRA.IO.Bytes message = new Bytes(Message);
			type.WriteTo(writer);
			message.WriteTo(writer);
			writer.Write(ErrorCode);
			// ToFileTimeUtc needs a time on or after 1601. An earlier one, including
			// DateTime.MinValue, throws ArgumentOutOfRangeException after the strings and the code
			// have already been written.
			writer.Write(TimeStamp.ToFileTimeUtc());
		}
		#endregion
	}
}
