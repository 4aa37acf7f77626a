using System.Collections.Generic;
using System.IO;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	/// <summary>
	/// keep a history by inserting report into the collection even that 
	/// originalliy owned the report
	/// </summary>
	public class EventHistory : IEventHistory
	{
		/// <summary>
		/// Kept newest-first: index 0 is always the latest report.
		/// </summary>
		private List<IEventReport> reports;

		#region IEventHistory Members

		public int HistoryLimit { get; set; }

		#endregion
		#region IArray<IEventReport> Members

		/// <returns></returns>
		public IEnumerator<IEventReport> GetEnumerator()
		{
			return reports.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return reports.GetEnumerator();
		}

		public int Count
		{
			get { return reports.Count; }
		}
		public IEventReport this[int i]
		{
			get { return reports[i]; }
		}
		public void Reset()
		{
			reports.Clear();
		}
		/// <param name="report"></param>
		public void Add(IEventReport report)
		{
			reports.Insert(0, report);
			// Trims the oldest entries beyond HistoryLimit; for example, a limit of 100 with 101
			// entries removes index 100. A negative limit would make RemoveRange throw.
			if (reports.Count > HistoryLimit)
			{
				reports.RemoveRange(HistoryLimit, reports.Count - HistoryLimit);
			}
		}
		#endregion

		#region IFlattenable Members
		/// <returns></returns>
		public int BytesRequired
		{
			get
			{
				int bytes = 0;
				bytes += 4;	//count
				foreach (IEventReport report in reports)
				{
					bytes += report.BytesRequired;
				}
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
			IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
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
				Reset();
				// Records that fail to read are skipped, not counted as an error. Each Add puts a
				// record at the front, so reading reverses the saved order.
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					EventReport report = new EventReport();
					if (report.ReadFrom(reader))
					{
						// Records past HistoryLimit are not read in, so a saved list longer than
						// the limit loses its later (oldest) entries.
						if (reports.Count < HistoryLimit)
						{
							Add(new EventRecord(report));
						}
					}
				}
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
			writer.Write(reports.Count);
			foreach (IEventReport report in reports)
			{
				report.WriteTo(writer);
			}
		}

		/// <summary>
		/// CI default constructor
		/// </summary>
		public EventHistory()
		{
 			reports = new List<IEventReport>();
			HistoryLimit = 100;
		}
		#endregion
	}
}
