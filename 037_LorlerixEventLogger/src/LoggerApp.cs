using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Logging;

namespace Lorlerix.EventLogger
{
	/// <summary>
	/// This is the oprational core of the Event Logger. We support various interfacing methods from a
	/// program that runs as a "service", to a simple user-interface.
	/// </summary>
	public class LoggerApp : ITelegramActorFactory
	{

		public enum Mode
		{
			Service,
			App,
			Viewer
		}

		/// <summary>
		/// This overload ties all keep-alive timing to the UI timer, so it needs a running UI
		/// timer.
		/// </summary>
		public LoggerApp( Config _config, Mode mode )
		{
			Init( _config, mode, Timer.UI );
		}

		public LoggerApp( Config _config, Mode mode, Timer timer )
		{
			Init( _config, mode, timer );
		}

		public void OnClose()
		{
		}

		/// <summary>
		/// This value is never read here.
		/// </summary>
		const int MemReportInterval = 30;

		public void Init( Config _config, Mode mode, Timer timer )
		{
			nCollect = 0;

			config = _config;

			TheMode = mode;
			this.timer = timer;

			// The writer replaces the event log, so the history limit set on the old one is carried over.
			int historyLimit = Lorlerix.API.Logging.EventLogger.TheEventLog.History.HistoryLimit;
			Lorlerix.API.Logging.EventLogger.InitialiseAsWriter(config.LoggingPath, config.LoggingIntervalMinutes, config.RollingIntervalDays);
			Lorlerix.API.Logging.EventLogger.TheEventLog.History.HistoryLimit = historyLimit;

			telegramServer = new TelegramServer();
			telegramServer.Factory = this;

			// A viewer pointed at localhost falls back to App mode, which opens its own server
			// socket, unless the service is installed.
			if ( TheMode == Mode.Viewer && config.Host.ToUpper() == "LOCALHOST" )
			{
				TheMode = Mode.App;

				try
				{
					System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController( TheService.TheServiceName );
					// Reading Status throws when no service by that name exists. Only that decides
					// the mode, so the value itself is unused.
					System.ServiceProcess.ServiceControllerStatus st = sc.Status;

					// if we don't get exceptions ... the service must be installed
					TheMode = Mode.Viewer;
				}
				catch ( Exception )
				{
				}
			}

			// First call to ConfigChanged will set up the initial port
			ConfigChanged( this, EventArgs.Empty );
			// The handler is attached after the first direct call, so startup opens the port
			// exactly once.
			config.Changed += new EventHandler( ConfigChanged );
		}

		public void Cycle()
		{
			if ( serverSocket != null )
			{
				serverSocket.Cycle();
			}
		}


		private void ConfigChanged( object sender, EventArgs args )
		{
			UpdateSocket( config.Port );
		}

		public void UpdateSocket( int port )
		{
			// A viewer never opens a server socket, so Cycle does nothing in that mode.
			if ( TheMode == Mode.Viewer )
			{
				return;
			}

			if ( serverSocket != null )
			{
				// If the port is unchanged, the live socket and its clients are kept. Only a real
				// port change tears the socket down.
				if ( serverSocket.Port == port )
				{
					return;
				}

				// The handler is detached before closing so bytes from the old socket are not
				// forwarded.
				serverSocket.OnBytes -= new BytesHandler( ReceiveBytes );
				serverSocket.Close();
			}
			
			serverSocket = new ServerSocketDevice(port);
			serverSocket.OnBytes += new BytesHandler( ReceiveBytes );
			telegramServer.Server = serverSocket;
		}

		protected virtual void ReceiveBytes(Bytes bytes)
		{
			BytesHandler h = Received;
			if ( h!=null )
			{
				h(bytes);
			}
		}

		public ITelegramActor Create( int ident, TelegramDevice device )
		{
			// Every client shares the timer given at construction, so keep-alives run on that
			// timer's thread.
			return new EventLogStub( this, ident, device, timer );
		}

		public void ActorRemoved( int ident )
		{
		}

		public Lorlerix.API.Logging.EventLogger EventLogger
		{
			get
			{
				return Lorlerix.API.Logging.EventLogger.TheEventLog;
			}
		}

		public event BytesHandler Received;

		private Config config;
		private TelegramServer telegramServer;
		private ServerSocketDevice serverSocket;

		private Timer timer;

		public Mode TheMode;

		private int nCollect;
	}
}
