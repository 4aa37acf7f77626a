/*
 * Holds the station idents of an L-band channel. They are written as a four-byte count followed by
 * one four-byte int per ident.
 */
using System.Collections.Generic;
using System.IO;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// The station IDs an L-band channel carries, over telegrams.
	/// </summary>
	internal class RemoteStationList : RemoteLBandMessage, ILBandStationList
	{
		private List<int> idents = new List<int>();

		public RemoteStationList()
		{
		}

		public RemoteStationList(ILBandStationList list) : base(list)
		{
			// Copies the idents in the source's index order.
			for (int i = 0; i < list.NmrStation; i++)
				idents.Add(list.Ident(i));
		}

		public int NmrStation
		{
			get { return idents.Count; }
		}

		public int Ident(int i)
		{
			return idents[i];
		}

		protected override int SubclassBytesRequired
		{
			// For example, 2 idents need 4 * 3 = 12 bytes.
			get { return 4 * (1 + idents.Count); }
		}

		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			// A new list means earlier idents are not kept across reads.
			idents = new List<int>();
			for (int i = 0; i < count; i++)
				idents.Add(reader.ReadInt32());
			return true;
		}

		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(idents.Count);
			foreach (int ident in idents)
				writer.Write(ident);
		}
	}
}
