using System;
using Dravonix;
using IXMETRA;
using IXMETRA.Coord;
using System.Collections.Generic;

namespace Dravonix.Work
{
    /// <summary>
    /// Reflects the real target info, including range and bearing averaging with priori selected buffer length.
    /// </summary>
    public class TargetInfo : ITargetInfo
    {
        /// <summary>
        /// Range and bearing hold the averages of the buffers, not the last raw sample.
        /// </summary>
        private int ident;
        private string name;
        private TargetState status;
        private double range;
        private Heading bearing;
        private Geog location;

        /// <summary>
        /// The two buffers get one sample each per update, so their counts stay equal unless they
        /// are changed from outside.
        /// </summary>
        private ArrayList<double> rangeBuffer;
        private ArrayList<Heading> bearingBuffer;

        /// <summary>
        /// Creates a new instance of the target info.
        /// </summary>
        /// <param name="id">The identifier of this Target.</param>
        public TargetInfo(int id)
        {
            this.ident = id;
            this.name = "";
            this.status = TargetState.Blank;
            this.range = 0.0;
            this.bearing = new Heading();
            this.location = new Geog();
            this.rangeBuffer = new ArrayList<double>();
            this.bearingBuffer = new ArrayList<Heading>();
        }

        /// <summary>
        /// Copies the target from another source.
        /// </summary>
        /// <param name="info">The info to copy from.</param>
        public TargetInfo(ITargetInfo info)
        {
            this.bearing = new Heading();
            this.location = new Geog();
            this.rangeBuffer = new ArrayList<double>();
            this.bearingBuffer = new ArrayList<Heading>();

            // The bearing, location and buffers must exist before Copy, because Copy fills
            // existing objects instead of replacing them.
            this.Copy(info);
        }

        public void Copy(ITargetInfo info)
        {
            this.ident = info.Ident;
            this.name = info.Name;
            this.status = info.Status;
            this.range = info.Range;
            // Copies into the existing bearing object, so anyone holding the old Bearing reference
            // sees the new value.
            this.bearing.Copy(info.Bearing);
            this.location.Copy(info.Location);

            // Both buffers are cleared first, so the copy holds exactly the source history and not
            // old samples plus new ones.
            this.rangeBuffer.Clear();
            this.rangeBuffer.List.AddRange((IEnumerable<double>)info.RangeBuffer);

            this.bearingBuffer.Clear();
            this.bearingBuffer.List.AddRange((IEnumerable<Heading>)info.BearingBuffer);
        }

        /// <summary>
        /// Adds one sample to each buffer, trims each buffer to its newest bufferLength entries,
        /// then recomputes range and bearing as averages. The length is clamped to 1..20, so 0 acts
        /// as 1 and 50 acts as 20.
        /// </summary>
        public void UpdateRangeBearing(double rangeToAdd, Heading bearingToAdd, int bufferLength)
        {
            //Check the buffer length is 1 min 20 max
            if (bufferLength < 1)
                bufferLength = 1;
            else if (bufferLength > 20)
                bufferLength = 20;

            //Update the buffers 
            this.rangeBuffer.Add(rangeToAdd);
            // The buffers grow by one and may then shrink by more than one when bufferLength drops
            // below the current count. For example, 10 samples with a new length of 3 keeps the 3
            // newest.
            this.bearingBuffer.Add(bearingToAdd);
            // The oldest samples sit at index 0, so the front of the list is removed first.
            while (this.bearingBuffer.Count > 0 && this.bearingBuffer.Count > bufferLength)
            {
                this.bearingBuffer.List.RemoveAt(0);
            }
            while (this.rangeBuffer.Count > 0 && this.rangeBuffer.Count > bufferLength)
            {
                this.rangeBuffer.List.RemoveAt(0);
            }

            //Store the average value in the buffers
            if (this.rangeBuffer.Count > 0)
            {
                double sum = 0;
                foreach (var val in rangeBuffer)
                {
                    sum += val;
                }

                this.range = sum / this.rangeBuffer.Count;
            }
            if (this.bearingBuffer.Count > 0)
            {
                // Bearings are averaged as unit vectors so that values across north do not cancel.
                // For example, 350° and 10° give 0°, where a plain average would give 180°.
                double sumX = 0;
                double sumY = 0;
                foreach (var val in bearingBuffer)
                {
                    sumX += val.Cos;
                    sumY += val.Sin;
                }

                double avgX = sumX / this.bearingBuffer.Count;
                double avgY = sumY / this.bearingBuffer.Count;

                // A new Heading is assigned here, unlike in Copy, so earlier Bearing references
                // keep the old value.
                this.bearing = new Heading(SAngle.ArcTan(avgY, avgX).AsDegree);
            }
        }

        /// <summary>
        /// Only the history is cleared, and the last averaged range and bearing are kept until the
        /// next update.
        /// </summary>
        public void ResetRangeBearingBuffers()
        {
            this.rangeBuffer.Clear();
            this.bearingBuffer.Clear();
        }

        /// <summary>
        /// Gets the identifier of this Target.
        /// </summary>
        public int Ident
        {
            get
            {
                return this.ident;
            }
            private set
            {
                this.ident = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of this Target. Defaults to empty string.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the state of this target.
        /// </summary>
        public TargetState Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

        /// <summary>
        /// Gets the range of the target in meters.
        /// </summary>
        public double Range
        {
            get
            {
                return this.range;
            }
        }

        /// <summary>
        /// Gets the bearing of the target.
        /// </summary>
        public Heading Bearing
        {
            get
            {
                return this.bearing;
            }
        }
        /// <summary>
        /// Gets the buffer of recent ranges of the target.
        /// </summary>
        public IArray<double> RangeBuffer
        {
            get
            {
                return this.rangeBuffer;
            }
        }

        /// <summary>
        /// Gets the buffer of recent bearings of the target.
        /// </summary>
        public IArray<Heading> BearingBuffer
        {
            get
            {
                return this.bearingBuffer;
            }
        }

        /// <summary>
        /// Gets or sets the location of this target.
        /// </summary>
        public Geog Location
        {
            get
            {
                // Returns a clone, so changing the returned Geog does not move the target. Set
                // Location to change it.
                return this.location.Clone();
            }
            set
            {
                this.location.Copy(value);
            }
        }

        /// <summary>
        /// Returns true if this item matches the specified info.
        /// </summary>
        /// <param name="info">The info to test against.</param>
        /// <returns>True if matching.</returns>
        public bool IsTheSameAs(ITargetInfo info)
        {
            // Compares every field, including the full buffer contents in order. A match therefore
            // needs the same history and not just the same averages. Doubles are compared exactly,
            // with no tolerance.
            if (this.ident != info.Ident)
                return false;
            else if (string.Compare(this.name, info.Name) != 0)
                return false;
            else if (this.status != info.Status)
                return false;
            else if (this.range != info.Range)
                return false;
            else if (this.bearing.Value != info.Bearing.Value)
                return false;
            else if (!this.location.IsTheSameAs(info.Location))
                return false;
            else if(this.rangeBuffer.Count != info.RangeBuffer.Count)
                return false;
            else if (this.bearingBuffer.Count != info.BearingBuffer.Count)
                return false;
            else
            {
                // The counts are checked to be equal above, so indexing info's buffers within this
                // count stays in range.
                for (int i = 0; i < rangeBuffer.Count; i++)
                {
                    if(this.rangeBuffer[i] != info.RangeBuffer[i])
                        return false;
                }

                for (int i = 0; i < bearingBuffer.Count; i++)
                {
                    if (this.bearingBuffer[i].Value != info.BearingBuffer[i].Value)
                        return false;
                }
            }

            return true;
        }
    }
}
