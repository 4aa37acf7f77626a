/*
 * Wraps one AsteRx item as either a parsed GPSMessage or raw Bytes, tagged with a description and
 * an integer identifier.
 */
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	public class AsteRxMessage
	{
		public AsteRxMessage(GPSMessage _message, string _desc, int _ident)
		{
			message = _message;
			bytes = null;
			desc = _desc;
			ident = _ident;
		}

		public AsteRxMessage(Bytes _bytes, string _desc, int _ident) { Set(_bytes, _desc, _ident); }

		public void Set(Bytes _bytes, string _desc, int _ident)
		{
			message = null;
			bytes = _bytes;
			desc = _desc;
			ident = _ident;
		}

		/// <summary>
		/// Set and the GPSMessage constructor each null the other form, so callers test this to
		/// choose between Bytes and Message.
		/// </summary>
		public bool IsBytes { get { return bytes != null; } }

		public GPSMessage Message { get { return message; } }
		public Bytes Bytes { get { return bytes; } }
		public string Desc { get { return desc; } }
		public int Ident { get { return ident; } }

		private GPSMessage message;
		private Bytes bytes;
		private string desc;
		private int ident;
	} // class AsteRxMessage
}
