using System;
using System.Windows.Forms;

namespace Lorlerix.EventLogger
{
	/// <summary>
	/// Application mode without a window: a form that never shows and only serves the event log on
	/// the UI timer until the application exits.
	/// </summary>
	public class LoggerFormNoUI : Form
	{
		public LoggerFormNoUI( Config _config )
		{
			ShowInTaskbar = false;
			logger = new LoggerApp( _config, LoggerApp.Mode.App );
			IXMETRA.Timer.UI.AddCycle( OnTick );
		}

		protected override void SetVisibleCore( bool value )
		{
			base.SetVisibleCore( false );
		}

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			IXMETRA.Timer.UI.Remove( OnTick );
			logger.OnClose();
			base.OnFormClosing( e );
		}

		private void OnTick( object sender, EventArgs args )
		{
			logger.Cycle();
		}

		private LoggerApp logger;
	}
}
