using System;
using System.Collections;
using System.Collections.Generic;

namespace IXMETRA.Sharp.TimeSeries
{
   /// <summary>One sample of a series: time in seconds, value and flags.</summary>
   public class Record : IRecord
   {
      private readonly double seconds;
      private readonly double value;
      private readonly byte flags;

      public Record(double _seconds, double _value, byte _flags)
      {
         seconds = _seconds;
         value = _value;
         flags = _flags;
      }

      public double Seconds { get { return seconds; } }
      public double Value { get { return value; } }
      public byte Flags { get { return flags; } }
   }

   /// <summary>
   /// A titled series of records in time order, identified by its slot number.
   /// </summary>
   public class TimeSeries : IEnumerable<IRecord>
   {
      private readonly List<IRecord> records = new List<IRecord>();

      public TimeSeries(int _slot, string _title)
      {
         Slot = _slot;
         Title = _title;
      }

      public int Slot { get; private set; }
      public string Title { get; set; }
      public int Count { get { return records.Count; } }
      public IRecord this[int i] { get { return records[i]; } }

      /// <summary>Adds a record; one older than the last is placed in time order.</summary>
      public void Add(IRecord record)
      {
         int i = records.Count;
         while (i > 0 && records[i - 1].Seconds > record.Seconds) i--;
         records.Insert(i, record);
      }

      public void Add(double seconds, double value)
      {
         Add(new Record(seconds, value, 0));
      }

      public IEnumerator<IRecord> GetEnumerator() { return records.GetEnumerator(); }
      IEnumerator IEnumerable.GetEnumerator() { return records.GetEnumerator(); }
   }

   /// <summary>
   /// A titled set of series shown together, with their common time and value ranges.
   /// </summary>
   public class TimeSeriesSet
   {
      private readonly List<TimeSeries> slots = new List<TimeSeries>();

      public TimeSeriesSet(string _title)
      {
         Title = _title;
      }

      public string Title { get; set; }
      public int NmrSlot { get { return slots.Count; } }
      public TimeSeries GetSlot(int i) { return slots[i]; }

      public void Add(TimeSeries series) { slots.Add(series); }

      public bool HasData
      {
         get
         {
            foreach (TimeSeries ts in slots) if (ts.Count > 0) return true;
            return false;
         }
      }

      public double StartTime { get { return Extreme(r => r.Seconds, true); } }
      public double EndTime { get { return Extreme(r => r.Seconds, false); } }
      public double MinValue { get { return Extreme(r => r.Value, true); } }
      public double MaxValue { get { return Extreme(r => r.Value, false); } }

      double Extreme(Func<IRecord, double> field, bool lowest)
      {
         bool any = false;
         double result = 0;
         foreach (TimeSeries ts in slots)
         {
            foreach (IRecord r in ts)
            {
               double v = field(r);
               if (!any || (lowest ? v < result : v > result)) result = v;
               any = true;
            }
         }
         return result;
      }

      /// <summary>
      /// Each series replaced by the change from one record to the next, stamped at the later
      /// time. With skipGaps, records more than maxGap seconds apart give no difference.
      /// </summary>
      public TimeSeriesSet FirstDifference(double maxGap, bool skipGaps)
      {
         TimeSeriesSet result = new TimeSeriesSet(Title);
         foreach (TimeSeries ts in slots)
         {
            TimeSeries diff = new TimeSeries(ts.Slot, ts.Title);
            IRecord last = null;
            foreach (IRecord r in ts)
            {
               if (last != null && !(skipGaps && r.Seconds - last.Seconds >= maxGap))
               {
                  diff.Add(new Record(r.Seconds, r.Value - last.Value, r.Flags));
               }
               last = r;
            }
            result.Add(diff);
         }
         return result;
      }

      /// <summary>
      /// Each series less the series of the given slot, at the times both have a record. The
      /// reference series itself (all zeros) is kept only when includeReference is set.
      /// </summary>
      public TimeSeriesSet DifferenceAgainst(int slot, bool includeReference)
      {
         TimeSeries reference = slots.Find(s => s.Slot == slot);
         TimeSeriesSet result = new TimeSeriesSet(Title);
         if (reference == null) return result;
         Dictionary<double, double> refValues = new Dictionary<double, double>();
         foreach (IRecord r in reference) refValues[r.Seconds] = r.Value;
         foreach (TimeSeries ts in slots)
         {
            if (ts == reference && !includeReference) continue;
            TimeSeries diff = new TimeSeries(ts.Slot, ts.Title);
            foreach (IRecord r in ts)
            {
               double v;
               if (refValues.TryGetValue(r.Seconds, out v))
               {
                  diff.Add(new Record(r.Seconds, r.Value - v, r.Flags));
               }
            }
            result.Add(diff);
         }
         return result;
      }
   }
}
