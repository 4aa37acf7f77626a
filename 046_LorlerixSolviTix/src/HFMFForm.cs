/*
 * Runs a Windows Forms window that shows a correction device's identity, mode and per-channel
 * status, and lets the user change the mode and the frequency and rate of the first two channels.
 * The constructor fills the choice lists, starts an HFMFDriver and installs an event logger proxy.
 * Nothing reads the device until the driver raises Initialised. That handler fills both summaries,
 * starts a watchdog monitor whose status text goes into the title bar, and subscribes to the
 * device's change events. The update1/update2 flags and the fromProgram guard decide whether a
 * refresh may overwrite what the user is typing in a channel's editors.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using IXMETRA;
using Timer = IXMETRA.Timer;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;

namespace Lorlerix.SolviTix
{
	public class HFMFForm : Form
	{
		/// <summary>
		/// Created in the constructor; every handler reads its CorrectionDevice.
		/// </summary>
		private HFMFDriver driver;
		/// <summary>
		/// Title without the watchdog status; WatchdogUpdate always appends to this, so status
		/// texts do not pile up.
		/// </summary>
		private string baseTitle;
		/// <summary>
		/// Stays null until Initialised runs.
		/// </summary>
		private WatchDogMonitor watchdogMonitor;
		
		/// <summary>
		/// Set while the code itself changes the mode combo box or the channel editors, so
		/// OperatingModeSelected does not send that selection back to the device and the editor
		/// handlers leave the update flags alone.
		/// </summary>
		private bool fromProgram = false;
		
		/// <summary>
		/// True while ChannelUpdate may overwrite channel 1's editors from the device. A user edit
		/// clears it; the Update button or a mode change sets it again. update2 does the same for
		/// channel 2.
		/// </summary>
		private bool update1 = true;
		private bool update2 = true;
		
		private EventLoggerProxy eventLogProxy;
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox deviceSummary;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox channelSummary;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox operatingMode;
		private System.Windows.Forms.GroupBox channel1Group;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox channel1Rate;
		private System.Windows.Forms.GroupBox channel2Group;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox channel2Rate;
		private System.Windows.Forms.Button channel1Update;
		private System.Windows.Forms.Button channel2Update;
		private System.Windows.Forms.TextBox channel1Frequency;
		private System.Windows.Forms.TextBox channel2Frequency;
		private System.Windows.Forms.Label label6;
		
		public HFMFForm()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			
			baseTitle =  "SolviTix Controller (" + Settings.App.Mode.ToString () + " link)";
			
			Text = baseTitle;
			
			// These strings are matched by equality against the device's OperatingMode in
			// DeviceUpdate and UpdateChannel, and written back to the device as-is.
			operatingMode.Items.Add ("MF MANUAL");
			operatingMode.Items.Add ("MF AUTODIST");
			operatingMode.Items.Add ("HF");
			
			channel1Rate.Items.Clear();
			// The items are boxed ints, which is what the (int) casts in UpdateChannel rely on.
			channel1Rate.Items.Add (50);
			channel1Rate.Items.Add (100);
			channel1Rate.Items.Add (200);
			
			channel2Rate.Items.Clear();
			channel2Rate.Items.Add (50);
			channel2Rate.Items.Add (100);
			channel2Rate.Items.Add (200);
			
			// Create a driver for processing device messages
			driver = new HFMFDriver(Timer.UI, null);
			// Subscribed before Start, so an Initialised raised during Start is not lost.
			driver.Initialised += new EventHandler(Initialised);
			driver.Start (Settings.App.Mode);
			
			// Set up a logger object using the properties in the configuration
			// file. We use a proxy event logger object so the logging service monitoring tool can be used to see events here
			eventLogProxy = new EventLoggerProxy(false);
			eventLogProxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.Error | EventLoggerProxy.AcceptedTypeMask.Trace;
			eventLogProxy.Buffer.HistoryLimit = 0;
			eventLogProxy.SetToDefault(Settings.App.EventLogHost, Settings.App.EventLogPort);
			EventLogger.InitialiseAsProxy(eventLogProxy);
		}
		
		/// <summary>
		/// Order matters: the summaries are filled first, then the watchdog is created, and only
		/// then are the change events hooked, so no handler runs before watchdogMonitor exists.
		/// </summary>
		private void Initialised(object sender, EventArgs args)
		{
			DeviceUpdate();
			ChannelUpdate();
			
			// Create a watchdog monitor
			watchdogMonitor = new WatchDogMonitor();
			watchdogMonitor.WatchDog = driver.CorrectionDevice.WatchDog;
			watchdogMonitor.Init (Timer.UI, 500.0);
			// The monitor is driven from Timer.UI with 500.0 as its period and uses a 20-second
			// timeout.
			watchdogMonitor.TimeOut = TimeSpan.FromSeconds(20.0);
			// All three monitor events lead to the same refresh, which rereads the current status
			// each time.
			watchdogMonitor.WatchStatusChanged += WatchdogUpdate;
			watchdogMonitor.StatusChanged += WatchdogUpdate;
			watchdogMonitor.IsOKChanged += WatchdogUpdate;
			
			// Hook the update events
			driver.CorrectionDevice.DisplayNameChanged += new DataUpdateHandler(DeviceUpdate);
			driver.CorrectionDevice.FirmwareVersionChanged += new DataUpdateHandler(DeviceUpdate);
			driver.CorrectionDevice.BootloaderVersionChanged += new DataUpdateHandler(DeviceUpdate);
			driver.CorrectionDevice.OperatingModeChanged += new DataUpdateHandler(DeviceUpdate);
			driver.CorrectionDevice.ActiveChannelChanged += new DataUpdateHandler(ChannelUpdate);
			driver.CorrectionDevice.ChannelChanged += new IndexedDataUpdateHandler(ChannelChanged);
		}
		
		private void WatchdogUpdate(object sender, EventArgs args)
		{
			// The status is used as an index into StatusCodes. With codes {"A","B"} and status 1,
			// the title becomes baseTitle + ": B". An out-of-range status leaves the title ending
			// in ": ", and null codes leave the title untouched.
			int status = watchdogMonitor.WatchDog.Status;
			string[] watchDogMsg = watchdogMonitor.WatchDog.StatusCodes;
			if (watchDogMsg == null)
				return;
			
			string watchDogMsgStr = string.Empty;
			
			if (status < watchDogMsg.Length && status >= 0)
				watchDogMsgStr = watchDogMsg[status];
			Text = baseTitle + ": " + (string.Format ("{0}", watchDogMsgStr));
		}
		
		/// <summary>
		/// Unlike ChannelUpdate, this refreshes both channel editors regardless of update1/update2,
		/// so a mode or identity change discards unsent edits.
		/// </summary>
		private void DeviceUpdate()
		{
			string mode = driver.CorrectionDevice.OperatingMode;
			
			StringBuilder sb = new StringBuilder();
			
			sb.AppendFormat("Name = {0}", driver.CorrectionDevice.DisplayName);
			sb.Append(Environment.NewLine);
			sb.AppendFormat("Firmware Version = {0}", driver.CorrectionDevice.FirmwareVersion);
			sb.Append(Environment.NewLine);
			sb.AppendFormat("Bootloader Version = {0}", driver.CorrectionDevice.BootloaderVersion);
			sb.Append(Environment.NewLine);
			sb.AppendFormat("Current Mode = {0}", mode);
			
			deviceSummary.Text = sb.ToString();
			
			fromProgram = true;
			operatingMode.SelectedItem = mode; 
			fromProgram = false;
			
			// Channel editing is disabled only for the exact string "MF AUTODIST"; any other mode,
			// including an unknown one, enables it.
			channel1Group.Enabled = (mode != "MF AUTODIST");
			channel2Group.Enabled = channel1Group.Enabled;
			
			fromProgram = true;
			IChannel channel = driver.CorrectionDevice.GetChannel (0);
			// "###.#" keeps at most one decimal: 283.5 gives "283.5", 2182.0 gives "2182", and 0
			// gives an empty box.
			channel1Frequency.Text = channel.Frequency.ToString("###.#");
			channel1Rate.SelectedItem = channel.TransmissionRate;
			
			channel = driver.CorrectionDevice.GetChannel (1);
			channel2Frequency.Text = channel.Frequency.ToString("###.#");
			channel2Rate.SelectedItem = channel.TransmissionRate;
			fromProgram = false;
		}
		
		/// <summary>
		/// The summary lists all ChannelCount channels, but the editors only ever show channels 0
		/// and 1, each refreshed only while its update flag is set.
		/// </summary>
		private void ChannelUpdate()
		{
			StringBuilder sb = new StringBuilder ();
			
			for (int i = 0; i < driver.CorrectionDevice.ChannelCount; ++i)
			{
				IChannel channel = driver.CorrectionDevice.GetChannel (i);
				sb.AppendFormat("Channel ID = {0}", channel.ChannelID);
				sb.Append(Environment.NewLine);
				sb.AppendFormat("Current Frequency = {0:f1} kHz ({1})", channel.Frequency, channel.Band);
				sb.Append(Environment.NewLine);
				sb.AppendFormat("Current Transmission Rate = {0}", channel.TransmissionRate);
				sb.Append(Environment.NewLine);
				sb.AppendFormat("Current SNR  = {0}{1}", channel.SNRatio, channel.SNRatioUnits);
				sb.Append(Environment.NewLine);
				sb.AppendFormat("Current Signal Strength  = {0}{1} ", channel.SignalStrength, channel.SignalStrengthUnits);
				sb.Append(Environment.NewLine);
				sb.AppendFormat("Current Station  = {0}", channel.ReferenceStation.Name);
				sb.Append(Environment.NewLine);
				sb.Append(Environment.NewLine);
			}
			
			channelSummary.Text = sb.ToString();
			
			// The guard keeps FrequencyChanged and RateChanged from clearing the flags during this
			// refresh.
			fromProgram = true;
			if (update1)
			{
				IChannel channel = driver.CorrectionDevice.GetChannel (0);
				channel1Frequency.Text = channel.Frequency.ToString("###.#");
				channel1Rate.SelectedItem = channel.TransmissionRate;
			}
			
			if (update2)
			{
				IChannel channel = driver.CorrectionDevice.GetChannel (1);
				channel2Frequency.Text = channel.Frequency.ToString("###.#");
				channel2Rate.SelectedItem = channel.TransmissionRate;
			}
			fromProgram = false;
		}
		
		/// <summary>
		/// The index is ignored; any channel change rebuilds the whole summary.
		/// </summary>
		private void ChannelChanged (int channelIndex)
		{
			ChannelUpdate();
		}
		
		/// <summary>
		/// Setting both flags lets the next channel refresh show the settings of the new mode in
		/// the editors.
		/// </summary>
		private void OperatingModeSelected(object sender, EventArgs e)
		{
			if (fromProgram)
				return;
			
			// Switching modes resets the settings
			update1 = true;
			update2 = true;
			driver.CorrectionDevice.OperatingMode = (string) operatingMode.SelectedItem;
		}
		
		/// <summary>
		/// Shared by both Update buttons; any sender other than channel1Update is treated as
		/// channel 2.
		/// </summary>
		private void UpdateChannel(object sender, EventArgs e)
		{
			Button button = (Button) sender;
			TextBox textBox;
			int rate = 0;
			
			IChannel originalChannel;
			
			if (button == channel1Update)
			{
				textBox = channel1Frequency;
				// A rate the list does not offer leaves no selection; the device's rate is kept.
				rate = (channel1Rate.SelectedItem != null) ? (int) channel1Rate.SelectedItem : driver.CorrectionDevice.GetChannel (0).TransmissionRate;
				originalChannel = driver.CorrectionDevice.GetChannel (0);
			}
			else
			{
				textBox = channel2Frequency;
				// A rate the list does not offer leaves no selection; the device's rate is kept.
				rate = (channel2Rate.SelectedItem != null) ? (int) channel2Rate.SelectedItem : driver.CorrectionDevice.GetChannel (1).TransmissionRate;
				originalChannel = driver.CorrectionDevice.GetChannel (1);
			}
			
			double frequency = 0.0;
			
			// Only a failed parse shows the range message. A parsed number, for example "2182", is
			// sent as-is, and "abc" stops here.
			if (!double.TryParse(textBox.Text, out frequency))
			{
				string range = "Frequency range: ";
				// Any mode other than "HF" gets the MF range text.
				if (driver.CorrectionDevice.OperatingMode == "HF")
					range += "1600-3600 kHz";
				else
					range += "283.5-325.0 kHz";
				
				MessageBox.Show(range, "Invalid frequency", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			
			// Set again so the refresh that follows the device's change shows the applied values.
			if (button == channel1Update)
				update1 = true;
			else
				update2 = true;
			
			// Built from the channel's current state, with only the frequency and rate replaced.
			StdChannel newConfig = new StdChannel (originalChannel);
			newConfig.Frequency = frequency;
			newConfig.TransmissionRate = rate;
			
			driver.CorrectionDevice.UpdateChannel (newConfig);
		}
		
		/// <summary>
		/// A user edit freezes that channel's editors against ChannelUpdate until Update or a mode
		/// change.
		/// </summary>
		private void FrequencyChanged(object sender, EventArgs e)
		{
			if (fromProgram)
				return;
			
			if (sender == channel1Frequency)
				update1 = false;
			else
				update2 = false;
		}
		
		private void RateChanged(object sender, EventArgs e)
		{
			if (fromProgram)
				return;
			
			if (sender == channel1Rate)
				update1 = false;
			else
				update2 = false;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null)
					components.Dispose();
			
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds and lays out the controls and wires their events; the Text set here is replaced
		/// by the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.deviceSummary = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.channelSummary = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.operatingMode = new System.Windows.Forms.ComboBox();
			this.channel1Group = new System.Windows.Forms.GroupBox();
			this.channel1Frequency = new System.Windows.Forms.TextBox();
			this.channel1Update = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.channel1Rate = new System.Windows.Forms.ComboBox();
			this.channel2Group = new System.Windows.Forms.GroupBox();
			this.channel2Frequency = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.channel2Update = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.channel2Rate = new System.Windows.Forms.ComboBox();
			this.channel1Group.SuspendLayout();
			this.channel2Group.SuspendLayout();
			this.SuspendLayout();
			// 
			// deviceSummary
			// 
			this.deviceSummary.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
							| System.Windows.Forms.AnchorStyles.Left)));
			this.deviceSummary.Location = new System.Drawing.Point(3, 23);
			this.deviceSummary.Multiline = true;
			this.deviceSummary.Name = "deviceSummary";
			this.deviceSummary.Size = new System.Drawing.Size(297, 160);
			this.deviceSummary.TabIndex = 1;
			this.deviceSummary.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(0, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Device Summary:";
			// 
			// channelSummary
			// 
			this.channelSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
							| System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.channelSummary.Location = new System.Drawing.Point(306, 23);
			this.channelSummary.Multiline = true;
			this.channelSummary.Name = "channelSummary";
			this.channelSummary.Size = new System.Drawing.Size(298, 186);
			this.channelSummary.TabIndex = 3;
			this.channelSummary.TabStop = false;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(303, 7);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(95, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Channel Summary:";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(0, 191);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(86, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Operating Mode:";
			// 
			// operatingMode
			// 
			this.operatingMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.operatingMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.operatingMode.FormattingEnabled = true;
			this.operatingMode.Location = new System.Drawing.Point(92, 188);
			this.operatingMode.Name = "operatingMode";
			this.operatingMode.Size = new System.Drawing.Size(208, 21);
			this.operatingMode.TabIndex = 5;
			this.operatingMode.SelectedIndexChanged += new System.EventHandler(this.OperatingModeSelected);
			// 
			// channel1Group
			// 
			this.channel1Group.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.channel1Group.Controls.Add(this.channel1Frequency);
			this.channel1Group.Controls.Add(this.channel1Update);
			this.channel1Group.Controls.Add(this.label5);
			this.channel1Group.Controls.Add(this.label4);
			this.channel1Group.Controls.Add(this.channel1Rate);
			this.channel1Group.Location = new System.Drawing.Point(3, 212);
			this.channel1Group.Name = "channel1Group";
			this.channel1Group.Size = new System.Drawing.Size(297, 45);
			this.channel1Group.TabIndex = 6;
			this.channel1Group.TabStop = false;
			this.channel1Group.Text = "Channel 1";
			// 
			// channel1Frequency
			// 
			this.channel1Frequency.Location = new System.Drawing.Point(74, 19);
			this.channel1Frequency.Name = "channel1Frequency";
			this.channel1Frequency.Size = new System.Drawing.Size(47, 20);
			this.channel1Frequency.TabIndex = 1;
			this.channel1Frequency.TextChanged += new System.EventHandler(this.FrequencyChanged);
			// 
			// channel1Update
			// 
			this.channel1Update.Location = new System.Drawing.Point(219, 17);
			this.channel1Update.Name = "channel1Update";
			this.channel1Update.Size = new System.Drawing.Size(72, 23);
			this.channel1Update.TabIndex = 4;
			this.channel1Update.Text = "Update";
			this.channel1Update.UseVisualStyleBackColor = true;
			this.channel1Update.Click += new System.EventHandler(UpdateChannel);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(127, 22);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(33, 13);
			this.label5.TabIndex = 2;
			this.label5.Text = "Rate:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(9, 22);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(59, 13);
			this.label4.TabIndex = 0;
			this.label4.Text = "Freq (kHz):";
			// 
			// channel1Rate
			// 
			this.channel1Rate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.channel1Rate.FormattingEnabled = true;
			this.channel1Rate.Location = new System.Drawing.Point(163, 19);
			this.channel1Rate.Name = "channel1Rate";
			this.channel1Rate.Size = new System.Drawing.Size(50, 21);
			this.channel1Rate.TabIndex = 3;
			this.channel1Rate.SelectedIndexChanged += new System.EventHandler(this.RateChanged);
			// 
			// channel2Group
			// 
			this.channel2Group.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.channel2Group.Controls.Add(this.channel2Frequency);
			this.channel2Group.Controls.Add(this.label6);
			this.channel2Group.Controls.Add(this.channel2Update);
			this.channel2Group.Controls.Add(this.label8);
			this.channel2Group.Controls.Add(this.channel2Rate);
			this.channel2Group.Location = new System.Drawing.Point(306, 212);
			this.channel2Group.Name = "channel2Group";
			this.channel2Group.Size = new System.Drawing.Size(298, 45);
			this.channel2Group.TabIndex = 7;
			this.channel2Group.TabStop = false;
			this.channel2Group.Text = "Channel 2";
			// 
			// channel2Frequency
			// 
			this.channel2Frequency.Location = new System.Drawing.Point(74, 18);
			this.channel2Frequency.Name = "channel2Frequency";
			this.channel2Frequency.Size = new System.Drawing.Size(47, 20);
			this.channel2Frequency.TabIndex = 1;
			this.channel2Frequency.TextChanged += new System.EventHandler(this.FrequencyChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(9, 21);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(59, 13);
			this.label6.TabIndex = 0;
			this.label6.Text = "Freq (kHz):";
			// 
			// channel2Update
			// 
			this.channel2Update.Location = new System.Drawing.Point(219, 16);
			this.channel2Update.Name = "channel2Update";
			this.channel2Update.Size = new System.Drawing.Size(72, 23);
			this.channel2Update.TabIndex = 4;
			this.channel2Update.Text = "Update";
			this.channel2Update.UseVisualStyleBackColor = true;
			this.channel2Update.Click += new System.EventHandler(UpdateChannel);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(127, 21);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(33, 13);
			this.label8.TabIndex = 2;
			this.label8.Text = "Rate:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// channel2Rate
			// 
			this.channel2Rate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.channel2Rate.FormattingEnabled = true;
			this.channel2Rate.Location = new System.Drawing.Point(163, 18);
			this.channel2Rate.Name = "channel2Rate";
			this.channel2Rate.Size = new System.Drawing.Size(50, 21);
			this.channel2Rate.TabIndex = 3;
			this.channel2Rate.SelectedIndexChanged += new System.EventHandler(this.RateChanged);
			// 
			// HFMFForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(606, 260);
			this.Controls.Add(this.channel2Group);
			this.Controls.Add(this.channel1Group);
			this.Controls.Add(this.operatingMode);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.deviceSummary);
			this.Controls.Add(this.channelSummary);
			this.Controls.Add(this.label2);
			this.Name = "HFMFForm";
			this.Text = "Norvevo HF/MF Controller:";
			this.channel1Group.ResumeLayout(false);
			this.channel1Group.PerformLayout();
			this.channel2Group.ResumeLayout(false);
			this.channel2Group.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
