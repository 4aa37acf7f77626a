/*
 * Keeps the current almanac's encoded bytes as this logger's static data; setting Almanac refills
 * that buffer, or empties it when null, then notifies StaticDataChanged subscribers.
 */
using System;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	public class AlmanacLogger : ILogger
	{
		private IAlmanac almanac = null;
		public AlmanacLogger()
		{
			// StaticData always returns this one instance; later updates change it through Empty
			// or Copy, never by reassignment.
			staticBytes = new Bytes();
		}
		public IAlmanac Almanac
		{
			get
			{
				return almanac;
			}
			set
			{
				almanac = value;
				OnAlmanacChanged(this, EventArgs.Empty);
			}
		}
		public ALFStream.Type DataType
		{
			get
			{
				return ALFStream.AlmanacDataType;
			}
		}
		public ALFStream.Type CompType
		{
			get
			{
				return ALFStream.AlmanacDeviceType;
			}
		}

		private Bytes staticBytes;
		public Bytes StaticData
		{
			get
			{
				return staticBytes;
			}
		}
		public event EventHandler StaticDataChanged
		{
			add
			{
				staticChanged += value;
			}
			remove
			{
				staticChanged -= value;
			}
		}

		public event BytesHandler LiveStream
		{
			add
			{
				bytesOut += value;
			}
			remove
			{
				bytesOut -= value;
			}
		}

		private EventHandler staticChanged = null;
		private BytesHandler bytesOut = null;

		public void OnAlmanacChanged(object sender, EventArgs args)
		{
			if (almanac == null)
			{
				staticBytes.Empty();
			}
			else
			{
				staticBytes.Copy(almanac.Encode());
			}
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			EventHandler handler = staticChanged;
			if (handler != null)
			{
				handler(this, System.EventArgs.Empty);
			}
		}
	}

}
