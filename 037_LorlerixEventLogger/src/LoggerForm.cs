using System;
using System.Drawing;
using System.Windows.Forms;
using Lorlerix.API.Logging;

namespace Lorlerix.EventLogger
{
	/// <summary>
	/// Application mode with a window: serves the event log on the UI timer and lists every event
	/// the log holds or receives.
	/// </summary>
	public class LoggerForm : Form
	{
		public LoggerForm( Config _config )
		{
			Text = "Lorlerix Event Logger";
			ClientSize = new Size( 640, 320 );

			eventList = new ListBox();
			eventList.Dock = DockStyle.Fill;
			eventList.HorizontalScrollbar = true;
			Controls.Add( eventList );

			// LoggerApp replaces the event log, so the log is read and hooked only after it exists.
			logger = new LoggerApp( _config, LoggerApp.Mode.App );
			Lorlerix.API.Logging.EventLogger log = logger.EventLogger;
			for ( int i = log.Count - 1; i >= 0; i-- )
			{
				eventList.Items.Add( Format( log[ i ] ) );
			}
			logger.EventLogger.NewEvent += OnNewEvent;
			IXMETRA.Timer.UI.AddCycle( OnTick );
		}

		public ListBox EventList { get { return eventList; } }

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			IXMETRA.Timer.UI.Remove( OnTick );
			logger.EventLogger.NewEvent -= OnNewEvent;
			logger.OnClose();
			base.OnFormClosing( e );
		}

		private void OnTick( object sender, EventArgs args )
		{
			logger.Cycle();
		}

		private void OnNewEvent( IEventReport report )
		{
			if ( InvokeRequired )
			{
				BeginInvoke( new EventReportHandler( OnNewEvent ), report );
				return;
			}
			eventList.Items.Add( Format( report ) );
		}

		private static String Format( IEventReport report )
		{
			String text = report.When + "  " + report.Type + "  ";
			if ( !String.IsNullOrEmpty( report.Source ) )
			{
				text += report.Source + "  ";
			}
			return text + report.Desc;
		}

		private ListBox eventList;
		private LoggerApp logger;
	}
}
