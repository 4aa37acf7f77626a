/*
 * Holds the name of the current L-band channel as a single string; a null source value becomes "".
 */
using System.IO;
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// The L-band channel in use, carried over telegrams.
	/// </summary>
	internal class RemoteCurrentChannel : RemoteLBandMessage, ILBandCurrentChannel
	{
		private string channel = "";

		public RemoteCurrentChannel()
		{
		}

		public RemoteCurrentChannel(ILBandCurrentChannel current) : base(current)
		{
			channel = current.Channel ?? "";
		}

		public string Channel
		{
			get { return channel; }
		}

		protected override int SubclassBytesRequired
		{
			// The payload is only the channel string, so its size is only that string's size.
			get { return Flattenable.BytesRequired(channel); }
		}

		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			channel = reader.ReadString();
			return true;
		}

		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(channel);
		}
	}
}
