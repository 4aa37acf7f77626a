/*
 * Holds an L-band access message: an enabled flag, two codes and a list of RTCM message types.
 * SubclassBytesRequired counts exactly what SubclassWriteTo writes, and SubclassReadFrom reads the
 * same fields in the same order.
 */
using System.Collections.Generic;
using System.IO;
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// An L-band access message carried over telegrams.
	/// </summary>
	internal class RemoteAccess : RemoteLBandMessage, ILBandAccess
	{
		private bool accessEnabled;
		private string serviceCode = "";
		private string newFormatCode = "";
		private List<int> rtcmMessageTypes = new List<int>();

		public RemoteAccess()
		{
		}

		public RemoteAccess(ILBandAccess access) : base(access)
		{
			accessEnabled = access.AccessEnabled;
			serviceCode = access.ServiceCode ?? "";
			newFormatCode = access.NewFormatCode ?? "";
			// A null list becomes empty, and the copy keeps later changes to the source out of
			// this message.
			rtcmMessageTypes = new List<int>(access.RTCMMessageTypes ?? new List<int>());
		}

		public bool AccessEnabled
		{
			get { return accessEnabled; }
		}

		public string ServiceCode
		{
			get { return serviceCode; }
		}

		public string NewFormatCode
		{
			get { return newFormatCode; }
		}

		public List<int> RTCMMessageTypes
		{
			// Returns the list that is held, so a caller's changes show up in the next write.
			get { return rtcmMessageTypes; }
		}

		protected override int SubclassBytesRequired
		{
			// One byte for the flag, then the two strings, then four bytes for the count plus four
			// for each type; for example, 3 types add 16 bytes.
			get { return 1 + Flattenable.BytesRequired(serviceCode) + Flattenable.BytesRequired(newFormatCode) + 4 * (1 + rtcmMessageTypes.Count); }
		}

		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			accessEnabled = reader.ReadBoolean();
			serviceCode = reader.ReadString();
			newFormatCode = reader.ReadString();
			int count = reader.ReadInt32();
			// A new list replaces the old one, so entries from an earlier read do not remain.
			rtcmMessageTypes = new List<int>();
			for (int i = 0; i < count; i++)
				rtcmMessageTypes.Add(reader.ReadInt32());
			return true;
		}

		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(accessEnabled);
			writer.Write(serviceCode);
			writer.Write(newFormatCode);
			writer.Write(rtcmMessageTypes.Count);
			foreach (int type in rtcmMessageTypes)
				writer.Write(type);
		}
	}
}
