using System;
using System.Collections.Generic;
using System.Text;

namespace IXMETRA
{
    /// <summary>
    /// Keeps the last Width samples twice: in arrival order, so the oldest can be dropped, and
    /// sorted by value, so the median is read straight from the middle.
    /// </summary>
    public class MedianFilter
    {
        private int index;
        private ArrayList<MedianValue> arrival;
        private ArrayList<MedianValue> sorted;
        private double median;

        public MedianFilter()
        {
            width = 10;
            sorted = new ArrayList<MedianValue>();
            sorted.List.Capacity = width;
            arrival = new ArrayList<MedianValue>();
            arrival.List.Capacity = width;
            index = 0;
        }

        public int Width { get { return width; } set { SetWidth(value); } }
        private void SetWidth(int value)
        {   if (value == width) return;
            width = value;
            EnsureSize();
            sorted.List.Capacity = width;
            arrival.List.Capacity = width;
        }
        private int width;

        public int Count { get { return sorted.Count; } }
        public IArray<MedianValue> Values { get { return sorted; } }

        public double TheMedian { get { return median; } }

        public void Zero()
        {
            sorted.Clear();
            arrival.Clear();

            median = 0;
            index = 0;
        }

        /// <summary>
        /// Inserts the sample and returns the new median. An equal value goes after the ones
        /// already there, so ties keep arrival order in the sorted list.
        /// </summary>
        public double Add(double value)

        {   int index0 = index++; // save the index for this value, we post increment it for the next value!
            MedianValue medianValue = new MedianValue(index0, value);

            // quickest first...
            arrival.Add(medianValue);
            // kill the oldest if we are over the limit
            EnsureSize();

            // run through sorted till we get to the right value, then insert it.
            int count = sorted.Count;
            for (int i = 0; i < count; i++)
            {
                if (value < sorted[i].Value)
                {
                    sorted.Insert(i, medianValue);
                    return CalcMedian();
                }
            }

            // we got here because this value is bigger than all the ones in our list.
            sorted.Add(medianValue);
            return CalcMedian();
        }

        private void EnsureSize()
        {   while (arrival.Count > width)
                RemoveFront();
        }

        /// <summary>
        /// Matches on Index, not Value, because duplicate values must not remove the wrong sample.
        /// The search starts from the end nearer the value so the scan is short.
        /// </summary>
        private void RemoveFront()
        {   MedianValue removeObject = arrival.First;
            arrival.List.RemoveAt(0);

            // ok, now we need to remove this from the other list.
            int sortedCount = sorted.Count; // and in sorted we search from the side the value lies on relative to the median!

            // Compares against the median from the previous Add, which is enough to pick a search
            // side; either loop still finds the entry in the end.
            if (removeObject.Value > median)
            {   for (int outter = sortedCount - 1; outter >= 0; outter--)
                {   MedianValue test = sorted[outter];
                    if (test.Index == removeObject.Index)
                    {   sorted.List.RemoveAt(outter);
                        return;
                    }
                }
            }
            else
            {   for (int outter = 0; outter < sortedCount; outter++)
                {   MedianValue test = sorted[outter];
                    if (test.Index == removeObject.Index)
                    {   sorted.List.RemoveAt(outter);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least one entry, and Add always inserts before calling here. Example: sorted
        /// 1,3,8,9 gives (3+8)/2 = 5.5.
        /// </summary>
        private double CalcMedian()
        {   // is the array odd or even?
            int count = sorted.Count;
            if (count % 2 == 1)
                median = sorted[count / 2].Value;
            else
            {   int hi = count / 2;
                median = (sorted[hi - 1].Value + sorted[hi].Value) / 2;
            }

            return median;
        }

        public string ExtreemsString() { return ExtreemsString(5, "{0}"); }

        public string ExtreemsString(string format) { return ExtreemsString(5, format); }

        public string ExtreemsString(int nEnd) { return ExtreemsString(nEnd, "{0}"); }

        /// <summary>
        /// Lists the nEnd smallest and nEnd largest values, with " ... " in place of the middle.
        /// Example: count 12, nEnd 5 prints items 1-5, then " ... ", then items 8-12.
        /// </summary>
        public string ExtreemsString(int nEnd, string format)
        {   StringBuilder sb = new StringBuilder();
            int capacity = Width;
            if (capacity > 2 * nEnd) capacity = 2 * nEnd;
            // This is only a rough size guess of about ten characters per value plus some slack.
            sb.Capacity = (capacity * 10) + 50;

            string sep = " ";

            int count = Count;
            int ii = 0;

            foreach (MedianValue mv in Values)
            {   ii++;
                if (ii <= nEnd || ii > count - nEnd)
                {   sb.Append(sep);
                    sb.AppendFormat(format, mv.Value);
                    sep = ", ";
                }
                else
                    sep = " ... ";
            }

            return sb.ToString();
        }
    }
}
