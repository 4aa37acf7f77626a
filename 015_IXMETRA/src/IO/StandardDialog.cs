using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Interop;

namespace IXMETRA.IO
{
	/// <summary>
	/// A standard dialogue layout to deal with IO setup and debugging in a GUI
	/// - setting an IO mode from a compact, sharable param string.
	/// - displaying traffic in and out as a scrolling table with time stamps.
	/// - detaching the bytes logging from the device IO.
	/// </summary>
	public class StandardDialog : Form {
		private EventHandler applyHandler;

		private IStandardDevice device;
		private StandardParam paramOnly;

		private StandardPanel ioPanel;
		private ScrollPanel scrollPanel;
		
		private IChannel channel;

		/// <summary>
		/// Creator (dialog with IO control and scroller - watcher).
		/// </summary>
		/// <param name="_device">The device to be controlled and monitored.</param>
		public StandardDialog (IStandardDevice _device)
		{			
			device = _device;
			channel = null;
			
			Init();
		}
		
		/// <summary>
		/// Creator (dialogue with IO control only - no scroller - watcher).
		/// </summary>
		/// <param name="param">The IO parameters to use with the IO control block.</param>
		public StandardDialog (StandardParam param)
		{
			paramOnly = param;
			channel = null;
			
			Init();
		}
		
		/// <summary>
		/// Same as the IDevice version but monitors a TIO Channel class
		/// </summary>
		/// <param name="param">The IO parameters to use with the IO control block.</param>
		/// <param name="_channel">The IO Channel to monitor through the watcher.</param>
		public StandardDialog (StandardParam param, IChannel _channel)
		{
			paramOnly = param;
			channel = _channel;
			
			Init();
		}

		public void Init ()
		{
			this.Text = "Edit IO Parameters";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = true;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			
			Dialog.CheckTopMost(this);

			FlowLayoutPanel outPanel = new FlowLayoutPanel();
			
			outPanel.Dock = DockStyle.Fill;
			outPanel.AutoSize = true;
			
			outPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			outPanel.FlowDirection = FlowDirection.TopDown;

			FlowLayoutPanel ioPart = new FlowLayoutPanel();
			
			ioPart.Dock = DockStyle.Fill;
			ioPart.AutoSize = true;
			ioPart.Anchor = AnchorStyles.None;
			
			ioPart.FlowDirection = FlowDirection.LeftToRight;

			ioPanel = new StandardPanel();
			
			if (device != null) {
				ioPanel.Source = device.Param;
			}
			else {
				ioPanel.Source = paramOnly;
			}
			
			int panelSize = ioPanel.Width;

			ioPart.Controls.Add(ioPanel);
			
			// A scroller is built whenever there is something to watch. With a device, it is only
			// shown when that device is live, but it stays connected either way.
			if (channel != null || device != null) {
				scrollPanel = new ScrollPanel();
				
				scrollPanel.BackColor = Color.White;
				
				if (device != null) {
					scrollPanel.ConnectTo(device);
				}
				else if (channel != null) {
					// The crossed wiring is intended: channel output shows as scroller input, and
					// channel input shows as scroller output.
					channel.Output += scrollPanel.AddInput;
					channel.Input += scrollPanel.AddOutput;
				}
				
				scrollPanel.BorderStyle = BorderStyle.Fixed3D;
				
				scrollPanel.Size = new Size(panelSize, panelSize);
				
				// When channel is null, device is non-null here, because the enclosing condition
				// guarantees it.
				if (channel != null || device.IsLive) {
					ioPart.Controls.Add(scrollPanel);
				}
			}
			
			outPanel.Controls.Add(ioPart);
			
			Button btnOK = new Button();

			// Parented to the form at first, then moved into the buttons panel by Controls.Add.
			btnOK.Parent = this;
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Click += OnOK;
			this.AcceptButton = btnOK;
			
			Button btnClose = new Button();

			btnClose.Parent = this;
			btnClose.Text = "Close";
			btnClose.DialogResult = DialogResult.Cancel;
			btnClose.Click += OnCancel;
			this.CancelButton = btnClose;

			Button btnApply = new Button();

			btnApply.Parent = this;
			btnApply.Text = "Apply";
			btnApply.Click += OnApply;

			FlowLayoutPanel buttons = new FlowLayoutPanel();

			buttons.Dock = DockStyle.Fill;
			buttons.AutoSize = true;
			buttons.Anchor = AnchorStyles.None;

			buttons.FlowDirection = FlowDirection.LeftToRight;

			buttons.Controls.Add(btnOK);
			buttons.Controls.Add(btnClose);
			buttons.Controls.Add(btnApply);
			
			outPanel.Controls.Add(buttons);
			
			this.Controls.Add(outPanel);
		}
		
		//re-assert running IO on the dialogue (after the dialogue has been closed)
		//if IO device or scroller are those provided in the constructor.
		public void AssertIO ()
		{
			if (device != null) {
				// Rebinds the panel to a fresh copy of the parameters and reconnects the scroller
				// after an earlier OnExit detached it.
				ioPanel.Source = device.Param;
			}
			else {
				ioPanel.Source = paramOnly;
			}

			if (device != null) {
				// scrollPanel always exists here, because a non-null device always creates it in
				// Init.
				scrollPanel.ConnectTo(device);
			}
			else if (channel != null) {
				channel.Output -= scrollPanel.AddInput;
				channel.Input -= scrollPanel.AddOutput;
				channel.Output += scrollPanel.AddInput;
				channel.Input += scrollPanel.AddOutput;
			}
		}

		//Remove any connection between the IDevice and the bindings for the
		//scroller - else any open IDevice won't be garbage collected
		//(scroller being a part of the dialogue).
		public void DetachDeviceFromScroller ()
		{
			if (device != null) {
				scrollPanel.RemoveFrom(device);
			}
		}
		
		public void OnExit (bool isOK)
		{
			if (device != null) {
				// device.Param returns a new copy every time, so this reference comparison is true
				// whenever a device is present.
				if (isOK && device.Param != ioPanel.Source) {
					device.Param = ioPanel.Source;
					OnApply();
				}
				
				// Always detaches the scroller on exit, so the device holds no reference to the
				// dialog.
				scrollPanel.RemoveFrom(device);
			}
			else {
				// paramOnly is updated in place, so the caller's own StandardParam instance
				// receives the edits.
				if (isOK && paramOnly != ioPanel.Source) {
					paramOnly.Copy(ioPanel.Source);
					OnApply();
				}
				
				if (channel != null) {
					channel.Output -= scrollPanel.AddInput;
					channel.Input -= scrollPanel.AddOutput;
				}
			}
		}

		public void OnInput (Bytes bytes)
		{
			if (scrollPanel != null) {
				scrollPanel.AddInput(bytes);
			}
		}

		/// <summary>
		/// The button handler applies the edits, then raises the Apply event through the
		/// parameterless overload.
		/// </summary>
		public void OnApply (object sender, EventArgs e)
		{
			if (device != null) {
				device.Param = ioPanel.Source;
			}
			else {
				paramOnly.Copy(ioPanel.Source);	
			}
			
			OnApply();
		}

		public void OnOK (object sender, EventArgs e)
		{
			OnExit(true);
		}

		public void OnCancel (object sender, EventArgs e)
		{
			OnExit(false);
		}
		
		public ScrollPanel Scroller {
			get {
				return scrollPanel;
			}
		}

		/// <summary>
		/// Handler for Apply() event triggered by pressing the APPLY button
		/// </summary>
		public event EventHandler Apply {
			add {
				applyHandler = (EventHandler)Delegate.Combine(applyHandler, value);
			}
			remove {
				applyHandler = (EventHandler)Delegate.Remove(applyHandler, value);
			}
		}

		public virtual void OnApply ()
		{
			EventHandler handler = applyHandler;

			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}
	}
}
