/*
 * Holds a correction device configuration and a list of loggers, which it exposes through a count,
 * an indexer and enumeration. AddStream with only a type and a port forwards to the three-argument
 * AddStream, passing localhost as the host.
 */
using System;
using Lorlerix.API.CorrectionDevice;
using System.IO.Ports;
using IXMETRA.IO;
using System.Collections;
using System.IO;

#pragma warning disable 1030
#pragma warning restore 1030

using System.Collections.Generic;


namespace Lorlerix.API.Logging
{
	public partial class CorrectionDeviceLogger 
		: ILoggerSet
	{

		private List<ILogger> loggers;
		private ICorrectionDeviceConfig correctionDevice;
		private CheckedClientSocketDevice rtcmStream;

		private IXMETRA.Timer timer;

		public CorrectionDeviceLogger( IXMETRA.Timer timer )
		{
			// The timer is stored as given, and the logger list starts empty.
			this.timer = timer;

			loggers = new List<ILogger>();
		}


		public Lorlerix.API.CorrectionDevice.ICorrectionDeviceConfig CorrectionDevice
		{
			get { return correctionDevice; }
			set { SetCorrectionDevice(value); }
		}

		private void SetCorrectionDevice( ICorrectionDeviceConfig value )
		{
			// Reassigning the same device does nothing.
			if ( correctionDevice == value )	return;

			correctionDevice = value;
		}
		
		#region Loggable Stream Created


		/// <summary>
		/// Add a stream on the local host to the devices to log.
		/// </summary>
		/// <param name="type">indicates the stream type</param>
		/// <param name="port">The local port of the stream</param>
		public void AddStream( ALFStream.Type type, int port )
		{
			AddStream( type, "localhost", port );
		}

		#endregion

        #region ICollection Members

        public int Count
        {
            get { return loggers.Count; }
        }

        /// <summary>
        /// Read-only indexer; an index outside 0 to Count-1 throws from the underlying List.
        /// </summary>
        public ILogger this[int index]
        {
            get { return loggers[index]; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator<ILogger> GetEnumerator()
        {
            return loggers.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumeration delegates to the generic one, so both walk the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
