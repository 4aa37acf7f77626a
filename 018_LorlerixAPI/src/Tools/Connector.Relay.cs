using System;
using IXMETRA.IO;

namespace Lorlerix.API.Tools
{
    /// <summary>
    /// The relay between the two ends: bytes read at one end are sent out of the other.
    /// </summary>
    public partial class Connector
    {
        public Connector()
        {
        }

        /// <summary>
        /// Detaches the current ends and joins the new ones; either may be null.
        /// </summary>
        public void SetEnds(IXMETRA.IO.Device newEnd1, IXMETRA.IO.Device newEnd2)
        {
            if (end1 != null)
                end1.OnBytes -= FromEnd1;
            if (end2 != null)
                end2.OnBytes -= FromEnd2;

            end1 = newEnd1;
            end2 = newEnd2;

            if (end1 != null)
                end1.OnBytes += FromEnd1;
            if (end2 != null)
                end2.OnBytes += FromEnd2;
        }

        private void FromEnd1(Bytes bytes)
        {
            if (end2 != null && end2.IsOpen)
                end2.SendBytes(bytes);
        }

        private void FromEnd2(Bytes bytes)
        {
            if (end1 != null && end1.IsOpen)
                end1.SendBytes(bytes);
        }
    }
}
