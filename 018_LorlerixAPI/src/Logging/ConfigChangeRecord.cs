using System.IO;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	public class ConfigChangeRecord : IConfigChange
	{
		#region IFlattenable Members
		/// <summary>
		/// Construct from a byte array
		/// </summary>
		/// <param name="reader"></param>
		public ConfigChangeRecord(BinaryReader reader)
		{
			// Failures are not reported here; if the read fails, the properties stay null or
			// partly default.
			ReadFrom(reader);
		}
		/// <summary>
		/// direct c'tor
		/// </summary>
		/// <param name="user"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		public ConfigChangeRecord(string user, string oldValue, string newValue)
		{
			User = user;
			OldValue = oldValue;
			NewValue = newValue;
		}
		/// <summary>
		/// Construct from existing object
		/// </summary>
		/// <param name="report"></param>
		public ConfigChangeRecord(IEventReport report)
		{
			// When the report carries no config change, all three strings stay null.
			if (report.ConfigChange != null)
			{
				User = report.ConfigChange.User;
				OldValue = report.ConfigChange.OldValue;
				NewValue = report.ConfigChange.NewValue;
			}
		}
		#endregion
		#region IConfigChange Members

		/// <summary>
		/// The User level that triggered the change.
		/// </summary>
		public string User { get; set; }
		/// <summary>
		/// Old config value formatted as text for display.
		/// </summary>
		public string OldValue { get; set; }
		/// <summary>
		/// New config value formatted as text for display.
		/// </summary>
		public string NewValue { get; set; }

		#endregion
		#region IFlattenable Members

		public int BytesRequired
		{
			get
			{
				int bytes = 0;
				// Each field costs whatever Bytes needs for its string encoding; this only sizes
				// Capacity and does not limit the write.
				bytes += Bytes.BytesRequiredForString(User);
				bytes += Bytes.BytesRequiredForString(OldValue);
				bytes += Bytes.BytesRequiredForString(NewValue);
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
				IXMETRA.IO.Bytes user = new Bytes();
				if (!user.ReadFrom(reader))
				{
					return false;
				}
				IXMETRA.IO.Bytes oldValue = new Bytes();
				if (!oldValue.ReadFrom(reader))
				{
					return false;
				}
				IXMETRA.IO.Bytes newValue = new Bytes();
				if (!newValue.ReadFrom(reader))
				{
					return false;
				}
				User = user.DirectString();
				OldValue = oldValue.DirectString();
				NewValue = newValue.DirectString();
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
			// The field order user, old, new must match the order in ReadFrom.
			IXMETRA.IO.Bytes user = new Bytes(User);
			IXMETRA.IO.Bytes oldValue = new Bytes(OldValue);
			IXMETRA.IO.Bytes newValue = new Bytes(NewValue);
			user.WriteTo(writer);
			oldValue.WriteTo(writer);
			newValue.WriteTo(writer);
		}
		#endregion
	}
}
