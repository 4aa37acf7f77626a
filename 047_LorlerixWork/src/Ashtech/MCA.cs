/*
 * Holds one raw GPS record of type "MCA" and fills it from a received Message. SetFrom returns
 * true only for a non-query message of that type whose payload is exactly 36 bytes, and on success
 * it takes over the message's timestamp.
 */
using System;
using System.Diagnostics;

using IXMETRA;
using IXMETRA.IO;

using Lorlerix.API;

namespace Lorlerix.Work.Ashtech {
	internal class MCA : GPSRawInfo {
		public static readonly string RxType = "MCA";
		public static readonly int Length = 36;

		public static readonly bool WordChecksum = false;
		public static readonly Message Query = new Message(RxType, true);

		public MCA() : base(MCA.RxType) {
			Zero();
		}
		public void Zero() {}
		public bool SetFrom(Message message) {
			if (message.IsQuery) {
				return false;
			}
			if (message.GetType() != MCA.RxType) {
				return false;
			}
			Bytes bytes = message.Data;
			if (bytes.Length != MCA.Length) {
				return false;
			}
			try {
				this.Zero();
				BytesReader bytesReader = new BytesReader(bytes);
				using (OrderedBinaryReader orderedBinaryReader = new OrderedBinaryReader(bytesReader, ByteOrder.Unix)) {
					base.When = message.When;
				}
			}
			catch (Exception exception) {
				Debug.WriteLine(exception.Message);
				this.Zero();
				return false;
			}
			return true;
		}
	}
}
