/*
 * Turns the GLONASS ephemeris it is given into the static data of a GLONASS navigation log stream.
 * Setting Ephemeris, or calling OnEphemerisChanged as an event handler, encodes the ephemeris into
 * the held bytes and then raises StaticDataChanged.
 */
using System;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	/// <summary>
	/// Logs the latest ephemeris as static data, re-encoded on every change.
	/// </summary>
	public class GlonassEphemerisLogger : ILogger
	{
		private IGlonassEphemeris ephemeris = null;
		/// <summary>
		/// This field is never reassigned, so StaticData hands out the same Bytes object every time
		/// and only its contents change.
		/// </summary>
		private Bytes staticBytes = new Bytes();
		private EventHandler staticChanged = null;
		private BytesHandler bytesOut = null;

		public IGlonassEphemeris Ephemeris
		{
			get { return ephemeris; }
			set
			{
				ephemeris = value;
				OnEphemerisChanged(this, EventArgs.Empty);
			}
		}

		public ALFStream.Type DataType { get { return ALFStream.GloNavDataType; } }
		public ALFStream.Type CompType { get { return ALFStream.GloNavDeviceType; } }
		public Bytes StaticData { get { return staticBytes; } }

		public event EventHandler StaticDataChanged
		{
			add { staticChanged += value; }
			remove { staticChanged -= value; }
		}

		public event BytesHandler LiveStream
		{
			add { bytesOut += value; }
			remove { bytesOut -= value; }
		}

		/// <summary>
		/// Its signature matches EventHandler, so it can be hooked straight to an ephemeris change
		/// event; sender and args are not read. A null ephemeris empties the static data instead of
		/// leaving the last encoding in place.
		/// </summary>
		public void OnEphemerisChanged(object sender, EventArgs args)
		{
			if (ephemeris == null)
			{
				staticBytes.Empty();
			}
			else
			{
				staticBytes.Copy(ephemeris.Encode());
			}
			EventHandler handler = staticChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
