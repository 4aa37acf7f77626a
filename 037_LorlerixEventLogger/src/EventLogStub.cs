/*
 * Serves one connected telegram client of the event logger. Incoming telegrams on the device pass
 * through a filter. AddEvent bodies are decoded and added to the shared event log, and
 * RequestHistory is answered with the log's history. Each new event raised by the log is pushed
 * back to the client, and a keep-alive is sent every six seconds from the supplied timer. Shutdown
 * undoes the three subscriptions and clears the device and app references.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Logging;

namespace Lorlerix.EventLogger
{
	public class EventLogStub : ITelegramActor
	{
		public EventLogStub( LoggerApp _app, int _ident, TelegramDevice _device, Timer timer )
		{
			app = _app;
			ident = _ident;
			device = _device;
			device.TelegramReceived += new TelegramHandler(ReceiveTelegram);
			app.EventLogger.NewEvent += new EventReportHandler(OnNewEvent);

			filter = new TelegramFilter( 0x2C, 0x0017 );

			this.timer = timer;
			// The keep-alive callback stays registered on the shared timer until Shutdown removes
			// it.
			timer.FireEvery(TimeSpan.FromSeconds(6), SendKeepAlive);
		}

		#region ITelegramActor Members

		public int Ident
		{
			get
			{
				return ident;
			}
		}

		public TelegramDevice Device
		{
			get
			{
				return device;
			}
		}

		public void Shutdown()
		{
			// The timer callback and handlers are removed before device is cleared; a callback
			// already running on another thread checks its own copy of device.
			timer.Remove(SendKeepAlive);
			device.TelegramReceived -= new TelegramHandler(ReceiveTelegram);
			app.EventLogger.NewEvent -= new EventReportHandler(OnNewEvent);
			device = null;
			app = null;
		}

		#endregion

		# region Member referenced by ITelegramActor go here

		private void ReceiveTelegram( Telegram telegram )
		{
			if ( !( filter.Matches( telegram ) ) )
			{
				return;
			}

			// Message types other than AddEvent and RequestHistory fall through and are dropped.
			switch ( ( EventLoggerMessageType )( telegram.Head.three ) )
			{			
				case EventLoggerMessageType.AddEvent:
					OnAddEvent( telegram );
					return;
				case EventLoggerMessageType.RequestHistory:
					OnRequestHistory();
					return;
			}
		}

		/// <summary>
		/// Decode failures and exceptions both yield false, and ReceiveTelegram ignores the result,
		/// so a bad AddEvent is dropped silently.
		/// </summary>
		private bool OnAddEvent( Telegram telegram )
		{
			try
			{
				EventReport report = new EventReport();
				if( !report.Decode( telegram.Body) )
					return false;

				app.EventLogger.Add(report);
				return true;
			}

			catch ( Exception )
			{
				return false;
			}
		}

		private void OnRequestHistory()
		{
			Telegram reply = filter.Create( (int)(EventLoggerMessageType.History ));

			reply.SetBody(app.EventLogger.History);
			device.SendTelegram( reply );
		}

		public void OnNewEvent( IEventReport report )
		{
			Telegram push = filter.Create( (int)(EventLoggerMessageType.NewEvent) );
			push.SetBody(report);
			// Reading the field once into a local means that a Shutdown which nulls device between
			// the check and the send cannot cause a null dereference here.
			TelegramDevice d = device;
			if ( d != null )
				d.SendTelegram( push );
		}

		private void SendKeepAlive( object sender, EventArgs args )
		{
			Telegram ka = filter.Create( (int)(EventLoggerMessageType.KeepAlive) );
			TelegramDevice d = device;
			if ( d != null )
				d.SendTelegram( ka );
		}

		#endregion

		private int ident;
		private TelegramDevice device;
		private TelegramFilter filter;
		private LoggerApp app;
		Timer timer;
	}
}
