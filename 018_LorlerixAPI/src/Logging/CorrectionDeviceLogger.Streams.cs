using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	public partial class CorrectionDeviceLogger
	{
		/// <summary>
		/// Connects to a data stream of the device and logs what arrives as a live stream of the
		/// given type. The connection is kept up by the logger's timer.
		/// </summary>
		public void AddStream( ALFStream.Type type, string host, int port )
		{
			CheckedClientSocketDevice socket = new CheckedClientSocketDevice( host, port );
			timer.AddCycle( socket.CycleHandler );

			IOLogger logger = new IOLogger( type, ALFStream.IODeviceType );
			socket.OnBytes += logger.LiveBytesInput;
			loggers.Add( logger );
			rtcmStream = socket;
		}
	}
}
