/*
 * Reports unhandled Windows Forms thread exceptions. Init stores the application details and log
 * path in static fields and subscribes to Application.ThreadException, so it must run before any
 * such exception occurs. Each exception is appended to the log file by WriteFile. A modal dialog
 * then shows contact text from Info and the whole log. Close exits the application and Continue
 * only dismisses the dialog. While a dialog is showing, the static Dialog field is set, so later
 * exceptions are still logged but only call UpdateText on the open dialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using SD = System.Drawing;

using Threading = System.Threading;

namespace IXMETRA.AppDefn
{
	/// <summary>
	/// Summary description for AppErrorDialog.
	/// </summary>
	public class AppErrorDialog : Form
	{
		#region Public Detail

		#region Data
		/// <summary>
		/// Holds the window icon, the title prefix, and the name and number placed in the contact
		/// sentence.
		/// </summary>
		public class Info
		{
			public Icon Icon;
			public string AppName;
			public string Who;
			public string Number;
		}
		static Info AppInfo;
		static string ErrorPath;
		#endregion

		#region Functions
		public static void Init( Info appInfo, string errorPath )
		{
			AppInfo = appInfo;
			ErrorPath = errorPath;

			// The handler is added with +=, so calling Init twice would handle each exception
			// twice.
			Application.ThreadException += new Threading.ThreadExceptionEventHandler(HandleThreadException);
		}

		public static void HandleThreadException( object sender, Threading.ThreadExceptionEventArgs t )
		{
			// Logging comes first so the file already holds this exception when the dialog
			// constructor loads it.
			WriteFile( t.Exception, ErrorPath, true );

			if ( Dialog == null )
			{
				Dialog = new AppErrorDialog( ErrorPath, AppInfo );

				DialogResult result = Dialog.ShowDialog();
				// Cleared after ShowDialog returns, so the next exception opens a fresh dialog
				// that reloads the file.
				Dialog = null;

				// Close is wired to OK, while Continue, Escape and the window's close box all give
				// Cancel, so only Close ends the application.
				if ( result == DialogResult.OK )
					Application.Exit();
			}
			else
				Dialog.UpdateText();
		}
		#endregion
		#endregion

		#region Construction
		public AppErrorDialog( string path, Info info )
		{
			string text = 
				String.Format(
	"An unhandled error has occured.\r\nPlease contact {0} on {1}\r\nto help resolve this issue.", 
				info.Who, info.Number );

			Icon = info.Icon;
			Text = info.AppName + " : Unhandled Error";

			// Spacing scales with the font: a 13-pixel font gives 6-pixel padding through integer
			// division.
			int pad = Font.Height;
			Padding padding = new Padding( pad/2 );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ControlBox = true;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;

			// Together with the auto-sizing flow panel, this makes the form fit the label, buttons
			// and text box instead of using a fixed size.
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			flowDown = new FlowLayoutPanel();
			flowDown.Dock = DockStyle.Fill;
			flowDown.AutoSize = true;
			flowDown.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			flowDown.FlowDirection = FlowDirection.TopDown;
			flowDown.Padding = padding;

			label = new Label();
			label.AutoSize = true;
			label.Text = text;
			label.Margin = padding;
			label.Anchor = AnchorStyles.None;

			close = new Button();
			close.Text = "Close";
			close.DialogResult = DialogResult.OK;
			close.Anchor = AnchorStyles.None;
			close.Margin = padding;

			carryOn = new Button();
			carryOn.Text = "Continue";
			carryOn.DialogResult = DialogResult.Cancel;
			carryOn.Anchor = AnchorStyles.None;
			carryOn.Margin = padding;

			AcceptButton = close;
			CancelButton = carryOn;

			textBox = new RichTextBox();
			textBox.AcceptsTab = true;
			textBox.ReadOnly = true;
			textBox.WordWrap = true;
			textBox.Margin = padding;

			// Every entry appended to this path is shown, not only the latest exception.
			textBox.LoadFile( path, RichTextBoxStreamType.PlainText );

			textBox.Size = new SD.Size( ClientSize.Width - 2*pad, 10*Font.Height );
			textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			// The minimum wins whenever the computed size is smaller: with a 13-pixel font the box
			// is at least 390 by 130 pixels.
			textBox.MinimumSize = new SD.Size( 30 * Font.Height, 10 * Font.Height );

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.AutoSize = true;
			buttons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			buttons.FlowDirection = FlowDirection.LeftToRight;
			buttons.Anchor = AnchorStyles.None;
			buttons.Padding = padding;

			buttons.Controls.Add( close );
			buttons.Controls.Add( carryOn );

			flowDown.Controls.Add( label );
			flowDown.Controls.Add( buttons );
			// Top-down order puts the message first, then the buttons, then the log text.
			flowDown.Controls.Add( textBox );
			Controls.Add( flowDown );
		}
		#endregion

		#region Event Handling

		public void UpdateText()
		{
		}
		#endregion

		#region Data Members
		static AppErrorDialog Dialog;

		FlowLayoutPanel		flowDown;
		private Label		label;
		private Button		close;
		private Button		carryOn;
		private RichTextBox textBox;
		#endregion

		#region Test File
		public static void WriteFile( Exception except, string path, bool append )
		{
			// ensure path exists
			string dir = Path.GetDirectoryName( path );
			// An empty directory part means a bare file name, written relative to the current
			// directory with nothing created.
			if ( !string.IsNullOrEmpty( dir ) && !Directory.Exists( dir ) )
				Directory.CreateDirectory( dir );

			// Declared outside the try so finally can close the writer even when a write throws.
			StreamWriter os = null;
			try
			{
				// Failures opening or writing the file are swallowed by the empty catch, so they
				// do not escape to the thread exception handler.
				os = new StreamWriter( path, append );

				// The outer exception is written before the condition is first checked, then each
				// InnerException in turn with a separator between them.
				do // while ( except != null )
				{
					os.WriteLine( "Problem occured at " + DateTime.Now.ToString() );
					os.WriteLine( "Source: " + except.Source );
					os.WriteLine( "Message:" );
					os.WriteLine( except.Message );
					os.WriteLine();
					os.WriteLine( "Stack Trace:" );
					os.WriteLine( except.StackTrace );

					except = except.InnerException;

					if ( except != null ) 
					{
						os.WriteLine();
						os.WriteLine( "Inner Exception:" );
						os.WriteLine( "------------------------------------------" );
						os.WriteLine();
					}
				}
				while ( except != null );

				os.Flush();
			}
			catch ( Exception ) {}
			finally
			{
				if ( os != null )
					os.Close();
			}
		}
		#endregion
	}
}
