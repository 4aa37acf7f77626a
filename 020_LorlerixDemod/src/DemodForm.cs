/*
 * Shows a table with one column per demodulator channel from an LBR1 device and repaints whenever
 * the demodulator reports a change. The constructor routes event logging to the hub, subscribes to
 * the demodulator's events, attaches a watchdog monitor, creates a MainWindow around the same
 * device and then builds the table columns. SetCollumns rebuilds the table and makes one hidden
 * button per channel. OnPaint draws each channel's rows, then places that channel's button below
 * its last row and shows it. Clicking a channel button opens a dialog listing that channel's
 * stations.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using IXMETRA;

using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.SeptentrioLBR1;

namespace Lorlerix.Demod
{
	public class DemodForm : Form
	{
		#region data

		private MainWindow mainWindow;

		private TextTable textTable;
		/// <summary>
		/// Holds one button per channel. Position i belongs to channel i, which is also stored in
		/// the button's Tag.
		/// </summary>
		private List<Button> stationsButtons;

		private LBR1 lbr;
		private WatchDogMonitor watchDogMonitor;

		private EventLoggerProxy eventLogProxy;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button buttonDemod;
		private System.Windows.Forms.Button buttonStartChanMonitor;
		private System.Windows.Forms.Button buttonStopChanMonitor;
		private System.Windows.Forms.Label labelChanMonitor;

		#endregion

		#region constructor

		public DemodForm()
		{
			InitializeComponent();
			DoubleBuffered = true;

			this.textTable = new TextTable();
			this.stationsButtons = new List<Button>();

			#region logger

			this.eventLogProxy = new EventLoggerProxy( false );

			this.eventLogProxy.AcceptedTypes = EventLoggerProxy.SendToHub;
			this.eventLogProxy.Buffer.HistoryLimit = 0;		// no history required

			this.eventLogProxy.SetToDefault(Settings.App.EventLogHost, Settings.App.EventLogPort);

			EventLogger.InitialiseAsProxy( this.eventLogProxy );

			#endregion

			this.lbr = new LBR1();

			this.lbr.Demodulator.ActiveChannelChanged += new DataUpdateHandler(HandleDemodChannelChanged);
			this.lbr.Demodulator.ChannelChanged += new IndexedDataUpdateHandler(HandleDemodulatorChannelChanged);
			this.lbr.Demodulator.SignalLockChanged += new DataUpdateHandler(HandleDemodulatorStatusChanged);
			this.lbr.Demodulator.AccessEnabledChanged += new DataUpdateHandler(HandleDemodulatorStatusChanged);

			this.watchDogMonitor = new Lorlerix.API.WatchDogMonitor();
			this.watchDogMonitor.Init( IXMETRA.Timer.UI, 500 );
			this.watchDogMonitor.TimeOut = TimeSpan.FromSeconds( 20 );

			this.watchDogMonitor.WatchDog = ( this.lbr.WatchDog );
			this.watchDogMonitor.StatusChanged += new EventHandler( HandleWatchDogMonitorStatusChanged );
			this.watchDogMonitor.WatchStatusChanged += new EventHandler( HandleWatchDogStatusChanged );

			// This must come before SetCollumns, because SetCollumns reads the channel list
			// through mainWindow.Demodulator.
			this.mainWindow  = new MainWindow( this.lbr );

			SetCollumns();

			this.buttonDemod.Click += new System.EventHandler(this.HandleButtonDemodClick);
			this.buttonStartChanMonitor.Click += new System.EventHandler(this.HandleButtonStartChanMonitorClick);
			this.buttonStopChanMonitor.Click += new System.EventHandler(this.HandleButtonStopChanMonitorClick);
		}

		#endregion

		#region event handlers

		/// <summary>
		/// The status value indexes StatusCodes. A negative or out-of-range status leaves the text
		/// empty, and a null code list returns before any lookup.
		/// </summary>
		private void HandleWatchDogStatusChanged(object sender, EventArgs e)
		{
			int status = this.watchDogMonitor.WatchDog.Status;
			string[] statusCodes = this.watchDogMonitor.WatchDog.StatusCodes;

			if (statusCodes == null) return;

			string statusText = string.Empty;

			if (status	< statusCodes.Length && status	>= 0)
				statusText = statusCodes[status];
		}

		private void HandleWatchDogMonitorStatusChanged(object sender, EventArgs e)
		{
			string statusMessage = this.watchDogMonitor.Status;
		}

		private void HandleButtonStartChanMonitorClick(object sender, EventArgs e)
		{
			// Starts the monitor for channel 0 only.
			this.mainWindow.Demodulator.StartChannelMonitor( 0 );
		}

		private void HandleButtonStopChanMonitorClick(object sender, EventArgs e)
		{
			this.mainWindow.Demodulator.StopChannelMonitors();
		}

		private void HandleDemodulatorStatusChanged()
		{
			Invalidate();
		}

		/// <summary>
		/// Columns are rebuilt only when the channel count grows past the existing column count.
		/// For example, 2 columns and 3 channels triggers a rebuild. A shrink keeps the old
		/// columns, and OnPaint simply draws fewer of them.
		/// </summary>
		private void HandleDemodulatorChannelChanged(int index)
		{
			if (this.mainWindow.Demodulator.ChannelCount > this.textTable.Count)
				SetCollumns();
			
			Invalidate();
		}

		private void HandleDemodChannelChanged()
		{
			if (this.mainWindow.Demodulator.ChannelCount > this.textTable.Count)
				SetCollumns();
			
			Invalidate();
		}

		/// <summary>
		/// Clearing Parent takes each old button off the form before the list is emptied, so stale
		/// buttons are not left on screen. The new buttons stay hidden until OnPaint positions
		/// them.
		/// </summary>
		private void SetCollumns()
		{
			foreach ( Button b in stationsButtons )
				b.Parent = null;
			stationsButtons.Clear();

			// set up the text table
			textTable = new TextTable();
			string pattern = "xxxxxxxxxxxxxxxx";    // longest string will be used as a pattern

			int count = mainWindow.Demodulator.ChannelCount;
			for ( int i = 0 ; i < count ; ++i )
			{
				IChannel channel = mainWindow.Demodulator.GetChannel( i );
				textTable.AddColumn( channel.ChannelID, pattern, TextTable.Align.Centre );

				Button b = new Button();
				b.Visible = false;
				b.Parent = this;
				b.Tag = i;
				b.Click += new EventHandler( HandleStationsButtonClick );

				stationsButtons.Add( b );
			}

		}

		private void HandleStationsButtonClick( object sender, EventArgs e )
		{
			Button button = sender as Button;
			if ( button == null ) return;

			// Tag holds the boxed channel index set in SetCollumns.
			int i = (int)button.Tag;
			IChannel channel = mainWindow.Demodulator.GetChannel( i );

			StationsDialog dialog = new StationsDialog();
			dialog.Text = string.Format( "Stations on {0}", channel.ChannelID );
			dialog.Stations = channel.AllStations;
			// The dialog is modeless, so each click opens another window.
			dialog.Show();
		}

		private void DemodForm_Load(object sender, EventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics g = e.Graphics;
			textTable.Calculate( g );

			double dx = 0;
			float  dy = 50F;

			// A dy of 50 puts the table below the top control row, which sits at y 12 with a
			// height of 23 and so ends at 35.
			g.TranslateTransform( (float)dx, dy );
			textTable.DrawTitle( g );
			g.ResetTransform();

			IDemodulatorConfig demod = mainWindow.Demodulator;
			int count = demod.ChannelCount;
			for ( int i = 0 ; i < count ; ++i )
			{
				// Skips channels that have no column yet. Without this, stationsButtons[i] would
				// go out of range.
				if ( i >= textTable.Count ) continue;

				// The row count restarts at 0 for each channel and increases with every Draw. For
				// a channel with 2 extras, the rows run from Active (0) to "Stations:" (10), which
				// leaves row at 11 for placing the button.
				int row = 0;
				IChannel channel = mainWindow.Demodulator.GetChannel( i );
				g.TranslateTransform( (float)dx, dy );
				textTable.Draw( g, row++, i, string.Format( "{0}", demod.ActiveChannelIndex == i ? "Active" : "-" ) );
				textTable.Draw( g, row++, i, string.Format( "{0}", channel.Band ) );
				textTable.Draw( g, row++, i, string.Format( "{0:F1} Hz", channel.Frequency ) );
				textTable.Draw( g, row++, i, string.Format( "{0:F3} {1}", channel.SignalStrength, channel.SignalStrengthUnits ) );
				textTable.Draw( g, row++, i, string.Format( "{0:F3} {1}", channel.SNRatio, channel.SNRatioUnits ) );
				textTable.Draw( g, row++, i, string.Format( "{0} bits/s", channel.TransmissionRate ) );
				textTable.Draw( g, row++, i, string.Format( "{0} ChannelExtras", channel.ChannelExtras.Keys.Count ) );
				foreach ( string key in channel.ChannelExtras.Keys )
					textTable.Draw( g, row++, i, channel.ChannelExtras[key] );
				textTable.Draw( g, row++, i, string.Format( "Ref. Stn.: {0}", channel.ReferenceStation.StationID ) );

				textTable.Draw( g, row++, i, "Stations:" );

				// Control locations use untransformed client coordinates, so the transform is
				// reset here and dy is added to the button's position by hand.
				g.ResetTransform();
				Button cb = stationsButtons[i];
				cb.Text = channel.AllStations.Count.ToString();
				// Centres the button in its column. For example, an offset of 100, a width of 120
				// and a button width of 75 give x = 100 + 22.5, which truncates to 122.
				cb.Location = new Point( (int)( textTable[i].OffsetF + ( textTable[i].Width - cb.Width ) / 2.0 ), (int)( textTable.FullHeight( row ) + dy ) );
				cb.Visible = true;
			}
		}

		private void HandleButtonDemodClick(object sender, EventArgs e)
		{
			// A closed MainWindow is disposed, so a new one is built on the same device.
			if(this.mainWindow.IsDisposed)
				this.mainWindow = new MainWindow(this.lbr);
			
			this.mainWindow.Show();
		}

		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here. The device, the watchdog monitor and
			// the log proxy are not released.
			if (disposing && (components != null))
				components.Dispose();
			
			base.Dispose( disposing );
		}
		#endregion

		/// <summary>
		/// Places the three buttons and the label along y 12. The 50 pixel table offset used in
		/// OnPaint depends on this.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DemodForm));
			this.buttonDemod = new System.Windows.Forms.Button();
			this.buttonStartChanMonitor = new System.Windows.Forms.Button();
			this.buttonStopChanMonitor = new System.Windows.Forms.Button();
			this.labelChanMonitor = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonDemod
			// 
			this.buttonDemod.Location = new System.Drawing.Point(12, 12);
			this.buttonDemod.Name = "buttonDemod";
			this.buttonDemod.Size = new System.Drawing.Size(75, 23);
			this.buttonDemod.TabIndex = 0;
			this.buttonDemod.Text = "Demodulator";
			this.buttonDemod.UseVisualStyleBackColor = true;
			// 
			// buttonStartChanMonitor
			// 
			this.buttonStartChanMonitor.Location = new System.Drawing.Point(250, 12);
			this.buttonStartChanMonitor.Name = "buttonStartChanMonitor";
			this.buttonStartChanMonitor.Size = new System.Drawing.Size(75, 23);
			this.buttonStartChanMonitor.TabIndex = 1;
			this.buttonStartChanMonitor.Text = "Start";
			this.buttonStartChanMonitor.UseVisualStyleBackColor = true;
			// 
			// buttonStopChanMonitor
			// 
			this.buttonStopChanMonitor.Location = new System.Drawing.Point(331, 12);
			this.buttonStopChanMonitor.Name = "buttonStopChanMonitor";
			this.buttonStopChanMonitor.Size = new System.Drawing.Size(75, 23);
			this.buttonStopChanMonitor.TabIndex = 2;
			this.buttonStopChanMonitor.Text = "Stop";
			this.buttonStopChanMonitor.UseVisualStyleBackColor = true;
			// 
			// labelChanMonitor
			// 
			this.labelChanMonitor.AutoSize = true;
			this.labelChanMonitor.Location = new System.Drawing.Point(157, 17);
			this.labelChanMonitor.Name = "labelChanMonitor";
			this.labelChanMonitor.Size = new System.Drawing.Size(87, 13);
			this.labelChanMonitor.TabIndex = 3;
			this.labelChanMonitor.Text = "Channel Monitor:";
			// 
			// DemodForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1002, 496);
			this.Controls.Add(this.labelChanMonitor);
			this.Controls.Add(this.buttonStopChanMonitor);
			this.Controls.Add(this.buttonStartChanMonitor);
			this.Controls.Add(this.buttonDemod);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DemodForm";
			this.Text = "Demodulator";
			this.Load += new System.EventHandler(this.DemodForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
