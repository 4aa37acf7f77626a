/*
 * Holds a beam table as a list of entries. Each entry is written as channel ID, name, region,
 * frequency, data rate and enabled flag, after a count. SubclassBytesRequired adds up those same
 * fields, and SubclassReadFrom rebuilds the list in that order.
 */
using System.Collections.Generic;
using System.IO;
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// An L-band beam table carried over telegrams.
	/// </summary>
	internal class RemoteBeamTable : RemoteLBandMessage, ILBandBeamTable
	{
		private List<BeamTableEntry> beamTable = new List<BeamTableEntry>();

		public RemoteBeamTable()
		{
		}

		public RemoteBeamTable(ILBandBeamTable table) : base(table)
		{
			if (table.BeamTable != null)
				beamTable = new List<BeamTableEntry>(table.BeamTable);
		}

		public List<BeamTableEntry> BeamTable
		{
			get { return beamTable; }
		}

		public bool BeamExists(string channelId)
		{
			// Uses an exact, case-sensitive string comparison.
			return beamTable.Exists(entry => entry.ChannelId == channelId);
		}

		protected override int SubclassBytesRequired
		{
			get
			{
				// Four bytes hold the entry count.
				int bytesRequired = 4;
				foreach (BeamTableEntry entry in beamTable)
					bytesRequired += Flattenable.BytesRequired(entry.ChannelId ?? "") + Flattenable.BytesRequired(entry.Name ?? "") + 2 + 4 * 2;
				return bytesRequired;
			}
		}

		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			beamTable = new List<BeamTableEntry>();
			for (int i = 0; i < count; i++)
			{
				BeamTableEntry entry = new BeamTableEntry();
				entry.ChannelId = reader.ReadString();
				entry.Name = reader.ReadString();
				entry.RegionId = reader.ReadByte();
				entry.Frequency = reader.ReadInt32();
				entry.DataRate = reader.ReadInt32();
				entry.Enabled = reader.ReadBoolean();
				beamTable.Add(entry);
			}
			return true;
		}

		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(beamTable.Count);
			foreach (BeamTableEntry entry in beamTable)
			{
				// Null strings are written as "", which matches the size count above.
				writer.Write(entry.ChannelId ?? "");
				writer.Write(entry.Name ?? "");
				writer.Write(entry.RegionId);
				writer.Write(entry.Frequency);
				writer.Write(entry.DataRate);
				writer.Write(entry.Enabled);
			}
		}
	}
}
