/*
 * Holds a stream's station selection: two overall flags, the stream ID, and parallel lists of
 * station idents and selected flags that share one index. Each station is written as an int
 * followed by a bool, after a count.
 */
using System.Collections.Generic;
using System.IO;
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Which stations of a stream are selected, carried over telegrams.
	/// </summary>
	internal class RemoteStationAccess : RemoteLBandMessage, ILBandStationAccess
	{
		private bool allStationsSelected;
		private bool noStationsSelected;
		private string streamID = "";
		private List<int> idents = new List<int>();
		/// <summary>
		/// Always the same length as idents, because both are filled together.
		/// </summary>
		private List<bool> selected = new List<bool>();

		public RemoteStationAccess()
		{
		}

		public RemoteStationAccess(ILBandStationAccess access) : base(access)
		{
			allStationsSelected = access.AllStationsSelected;
			noStationsSelected = access.NoStationsSelected;
			streamID = access.StreamID ?? "";
			// Copies each station by index, asking the source once for the ident and once for the
			// selected flag.
			for (int i = 0; i < access.NmrStation; i++)
			{
				idents.Add(access.Ident(i));
				selected.Add(access.Selected(i));
			}
		}

		public bool AllStationsSelected
		{
			get { return allStationsSelected; }
		}

		public bool NoStationsSelected
		{
			get { return noStationsSelected; }
		}

		public string StreamID
		{
			get { return streamID; }
		}

		public int NmrStation
		{
			get { return idents.Count; }
		}

		public int Ident(int i)
		{
			// An index outside 0 to NmrStation-1 throws from the list indexer.
			return idents[i];
		}

		public bool Selected(int i)
		{
			return selected[i];
		}

		protected override int SubclassBytesRequired
		{
			// Two flag bytes, the stream string, a four-byte count, then 5 bytes per station; for
			// example, 3 stations add 4 + 15 bytes after the string.
			get { return 2 + Flattenable.BytesRequired(streamID) + 4 + 5 * idents.Count; }
		}

		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			allStationsSelected = reader.ReadBoolean();
			noStationsSelected = reader.ReadBoolean();
			streamID = reader.ReadString();
			int count = reader.ReadInt32();
			idents = new List<int>();
			selected = new List<bool>();
			// Ident and flag alternate for each station, so the two lists stay aligned.
			for (int i = 0; i < count; i++)
			{
				idents.Add(reader.ReadInt32());
				selected.Add(reader.ReadBoolean());
			}
			return true;
		}

		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(allStationsSelected);
			writer.Write(noStationsSelected);
			writer.Write(streamID);
			writer.Write(idents.Count);
			for (int i = 0; i < idents.Count; i++)
			{
				writer.Write(idents[i]);
				writer.Write(selected[i]);
			}
		}
	}
}
