using System;
using Lorlerix.API.Device;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using IXMETRA.IO.NMEA;

namespace Lorlerix.API.Tools
{
    /// <summary>
    /// Class to implement a two way connection between two correction devices.
    /// <remarks>
    /// <para>
    /// The class maintains links between the two devices and can co-ordiante all possible connections between the pair.
    /// The type of connecting device is derived from the supplied devices.
    /// </para>
    /// </remarks>
    /// </summary>
    public partial class Connector : IDisposable
    {
        /// <summary>
        /// When true, Dispose closes both ends; when false, it only detaches them, and the caller
        /// keeps ownership.
        /// </summary>
        private bool ownDevices;
        private IXMETRA.IO.Device end1, end2;
        public IXMETRA.IO.Device End1
        {
            get
            {
                return end1;
            }
        }

        public IXMETRA.IO.Device End2
        {
            get
            {
                return end2;
            }
        }

        public bool OwnDevices
        {
            get
            {
                return ownDevices;
            }
            set
            {
                ownDevices = value;
            }
        }

        /// <summary>
        /// Method to cycle the pair.
        /// </summary>
        /// <remarks>Calls the cycle method for each device if supplied.</remarks>
        public void Cycle()
        {
            if ( end1 != null )
            {
                // Each end is cycled independently; a null end is skipped.
                end1.Cycle();
            }
            if ( end2 != null )
            {
                end2.Cycle();
            }
        }

        /// <summary>
        /// Method to cycle the pair.
        /// </summary>
        /// <remarks>Supplied so an EventHandler delegate can be built for easy application to a thread or an event.
        /// <para>Calls the cycle method for each device if supplied.</para>
        /// </remarks>
        public void CycleHandler( object sender, EventArgs args )
        {
            Cycle();
        }

		/// <summary>
		/// Method to close the two devices.
		/// </summary>
		/// <remarks>Suppress the garbage collector</remarks>
		public void Close()
		{
			// Close and IDisposable.Dispose share this path, so either one releases the ends
			// exactly once per set of ends.
			Dispose(true);		
			GC.SuppressFinalize(this);
		}

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Close();
        }

        #endregion

		/// <summary>
		/// Protected method to dispose.
		/// </summary>
		/// <param name="disposing">>True if we are explicitly disposing, false if by the garbage collector.</param>
		protected void Dispose( bool disposing )
		{
			if ( disposing )
			{
                // Devices are closed before SetEnds(null, null), so both are still reachable at
                // this point.
                if (ownDevices)
                {
                    if (end1 != null)
                    {
                        end1.Close();
                    }

                    if (end2 != null)
                    {
                        end2.Close();
                    }
                }

                SetEnds(null, null);
                // Cleared again directly so the fields are null even if SetEnds leaves them set.
                end1 = null;
                end2 = null;

			}
		}
    }
}
