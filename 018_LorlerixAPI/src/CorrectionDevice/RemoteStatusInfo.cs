/*
 * Holds an L-band status report. The alarm texts come first, as a count followed by one string per
 * alarm, then the quality percent as a double, the quality text, five flags and the two geo-gating
 * enums as ints. SubclassReadFrom reads the fields in the order SubclassWriteTo writes them, and
 * SubclassBytesRequired counts the same bytes.
 */
using System.Collections.Generic;
using System.IO;
using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// An L-band status report (quality, alarms, lock and geo-gating), carried over telegrams.
	/// </summary>
	internal class RemoteStatusInfo : RemoteLBandMessage, ILBandStatus
	{
		private List<string> alarms = new List<string>();
		private double qualityPercent;
		private string qualityDescription = "";
		private bool isError;
		private bool isWarning;
		private bool isGood;
		private bool frameSynch;
		private bool signalLock;
		private GeoGatingMode geoGatingMode;
		private GeoGatingStatus geoGatingStatus;

		public RemoteStatusInfo()
		{
		}

		public RemoteStatusInfo(ILBandStatus status) : base(status)
		{
			for (int i = 0; i < status.NmrAlarms; i++)
				alarms.Add(status.GetAlarmDescription(i) ?? "");
			qualityPercent = status.QualityPercent;
			qualityDescription = status.QualityDescription ?? "";
			isError = status.IsError;
			isWarning = status.IsWarning;
			isGood = status.IsGood;
			frameSynch = status.FrameSynch;
			signalLock = status.SignalLock;
			geoGatingMode = status.GeoGatingMode;
			geoGatingStatus = status.GeoGatingStatus;
		}

		public int NmrAlarms
		{
			get { return alarms.Count; }
		}

		public string GetAlarmDescription(int i)
		{
			// An index outside 0 to NmrAlarms-1 throws from the list indexer.
			return alarms[i];
		}

		public double QualityPercent
		{
			get { return qualityPercent; }
		}

		public string QualityDescription
		{
			get { return qualityDescription; }
		}

		public bool IsError
		{
			get { return isError; }
		}

		public bool IsWarning
		{
			get { return isWarning; }
		}

		public bool IsGood
		{
			get { return isGood; }
		}

		public bool FrameSynch
		{
			get { return frameSynch; }
		}

		public bool SignalLock
		{
			get { return signalLock; }
		}

		public GeoGatingMode GeoGatingMode
		{
			get { return geoGatingMode; }
		}

		public GeoGatingStatus GeoGatingStatus
		{
			get { return geoGatingStatus; }
		}

		protected override int SubclassBytesRequired
		{
			get
			{
				// Four bytes for the alarm count, 8 for the percent, the quality string, 5 bytes
				// for the five flags and 8 for the two enums; each alarm string is added in the
				// loop below.
				int bytesRequired = 4 + 8 + Flattenable.BytesRequired(qualityDescription) + 5 + 8;
				foreach (string alarm in alarms)
					bytesRequired += Flattenable.BytesRequired(alarm);
				return bytesRequired;
			}
		}

		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			alarms = new List<string>();
			for (int i = 0; i < count; i++)
				alarms.Add(reader.ReadString());
			qualityPercent = reader.ReadDouble();
			qualityDescription = reader.ReadString();
			isError = reader.ReadBoolean();
			isWarning = reader.ReadBoolean();
			isGood = reader.ReadBoolean();
			frameSynch = reader.ReadBoolean();
			signalLock = reader.ReadBoolean();
			// The ints are cast to the enums without a check, so a value outside the named members
			// is kept as it is.
			geoGatingMode = (GeoGatingMode)reader.ReadInt32();
			geoGatingStatus = (GeoGatingStatus)reader.ReadInt32();
			return true;
		}

		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(alarms.Count);
			foreach (string alarm in alarms)
				writer.Write(alarm);
			writer.Write(qualityPercent);
			writer.Write(qualityDescription);
			writer.Write(isError);
			writer.Write(isWarning);
			writer.Write(isGood);
			writer.Write(frameSynch);
			writer.Write(signalLock);
			writer.Write((int)geoGatingMode);
			writer.Write((int)geoGatingStatus);
		}
	}
}
