using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using IXMETRA.IO.RTCM;
using IXMETRA.Sharp;
using Dravonix.LBandDecoder;

namespace Dravonix.Work
{
    /// <summary>
    /// Buffer containing a history of VTG messages.
    /// </summary>
    public class VTGBuffer
    {
        /// <summary>
        /// Holds clones of the added messages, oldest first, so the caller's later changes to a
        /// message do not alter the history.
        /// </summary>
        private ArrayList<VTGMessage> vtgMessages;
        private int maxMessages;
        private Stats statsCOG;
        private Stats statsSpeed;
        private SAngle meanCOG;
        private double meanSOG;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public VTGBuffer()
        {
            vtgMessages = new ArrayList<VTGMessage>();
            maxMessages = 10;
            statsCOG = new Stats();
            statsSpeed = new Stats();
        }

        /// <summary>
        /// Constructor with specified maximum buffer length.
        /// </summary>
        public VTGBuffer(int maxLength)
        {
            vtgMessages = new ArrayList<VTGMessage>();
            maxMessages = maxLength;
            statsCOG = new Stats();
            statsSpeed = new Stats();
        }

        /// <summary>
        /// Reset to a zero state.
        /// </summary>
        public void Reset()
        {
            vtgMessages.Clear();
            statsCOG.Zero();
            statsSpeed.Zero();
        }

        /// <summary>
        /// Add a new VTG message to the buffer history.
        /// </summary>
        public void Add(VTGMessage message)
        {
            vtgMessages.Add(message.Clone());
            CheckBufferLength();
            UpdateStats();
        }

        private void CheckBufferLength()
        {
            int len = maxMessages;
            // A maximum below 1 is treated as 1, so the newest message is always kept.
            if (len < 1) len = 1;
            // Only one message is dropped per call, which is enough while Add is the only way to
            // grow the list; lowering BufferMaxLength shrinks the list one message per later Add.
            if (vtgMessages.Count > len)
            {
                vtgMessages.List.RemoveAt(0);
            }
        }

        /// <summary>
        /// Mean speed of all messages added in the history buffer in knots.
        /// </summary>
        public double SOGMeanKnots
        {
            get { return meanSOG; }
        }

        /// <summary>
        /// Mean COG of all messages added in the history buffer in degrees.
        /// </summary>
        public double COGMeanDegrees
        {
            get { return meanCOG.AsHeading.Value; }
        }

        /// <summary>
        /// Recomputes both means from the whole buffer on every Add, so cost grows with the buffer
        /// length.
        /// </summary>
        private void UpdateStats()
        {
            statsSpeed.Zero();
            statsCOG.Zero();

            // Only 1 message so no need to spend time adding it to a Stats object
            if (vtgMessages.Count == 1)
            {
                VTGMessage vtg = vtgMessages[0];
                // A single message without a course gives a mean course of zero rather than
                // keeping the previous mean.
                meanCOG = vtg.HasCOG ? SAngle.FromDegrees(vtg.COG) : SAngle.Zero;
                meanSOG = vtg.HasKnots ? vtg.Knots : 0.0;
                return;
            }

            // Messages lacking speed or course are skipped only for that quantity, so the two
            // means can be taken over different message counts.
            double sumX = 0;
            double sumY = 0;
            foreach (VTGMessage vtg in vtgMessages)
            {
                if (vtg.HasKnots) statsSpeed.Update(vtg.Knots);
                if (vtg.HasCOG)
                {
                    SAngle cog = SAngle.FromDegrees(vtg.COG);
                    sumX += cog.Cos;
                    sumY += cog.Sin;
                }
            }

            // Courses are averaged as unit vectors, so 350 and 10 average to 0, not 180; the
            // heading is normalised when read through COGMeanDegrees.
            meanCOG = SAngle.ArcTan(sumY, sumX);
            meanSOG = statsSpeed.Mean;
        }

        /// <summary>
        /// Maximum length of the buffer in messages.
        /// </summary>
        public int BufferMaxLength
        {
            get { return maxMessages; }
            set { maxMessages = value; }
        }

        /// <summary>
        /// The current length of the buffer in messages.
        /// </summary>
        public int Length
        {
            get { return vtgMessages.Count; }
        }
    }
}
