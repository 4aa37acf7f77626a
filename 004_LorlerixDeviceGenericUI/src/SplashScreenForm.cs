namespace Lorlerix.Device.Generic.UI
{
	using System;
	using System.Drawing;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Full-screen "please wait" screen for long module operations (reset, recommissioning). It runs
	/// its own message loop on a background thread, so the static Async calls return at once and
	/// may come from any thread. Text set before the form is up is shown when it loads; a close
	/// asked for before then closes it as soon as it loads.
	/// </summary>
	public class SplashScreenForm : StaticLD6LCDForm
	{
		private static readonly object screenLock = new object();
		private static SplashScreenForm screen;
		private static bool showing;
		private static bool closeRequested;
		private static string labelText = "";

		private PictureBox loader;
		private Label statusLabel;

		public SplashScreenForm()
		{
			this.loader = new PictureBox();
			this.statusLabel = new Label();
			this.SuspendLayout();
			this.loader.Dock = DockStyle.Top;
			this.loader.Height = 240;
			this.loader.SizeMode = PictureBoxSizeMode.CenterImage;
			this.loader.Image = Properties.Resources.lorlerix_loader;
			this.statusLabel.Dock = DockStyle.Fill;
			this.statusLabel.Font = new Font("Tahoma", 18F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.statusLabel.ForeColor = Color.Green;
			this.statusLabel.TextAlign = ContentAlignment.TopCenter;
			this.BackColor = Color.White;
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.loader);
			this.Name = "SplashScreenForm";
			this.Text = "SplashScreenForm";
			// A window that can shrink is not kept above the others.
			this.TopMost = !canShrinkWindow;
			this.Load += new EventHandler(SplashScreenForm_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shows the screen; a call while it is already showing does nothing.
		/// </summary>
		public static void AsyncShowScreen()
		{
			lock (screenLock)
			{
				if (showing)
				{
					return;
				}
				showing = true;
				closeRequested = false;
			}
			Thread thread = new Thread(RunScreen);
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public static void AsyncUpdateLabel(string text)
		{
			lock (screenLock)
			{
				labelText = text;
				if (screen != null)
				{
					screen.BeginInvoke(new MethodInvoker(screen.ShowLabel));
				}
			}
		}

		public static void AsyncCloseScreen()
		{
			lock (screenLock)
			{
				closeRequested = true;
				if (screen != null)
				{
					screen.BeginInvoke(new MethodInvoker(screen.Close));
				}
			}
		}

		private static void RunScreen()
		{
			try
			{
				Application.Run(new SplashScreenForm());
			}
			finally
			{
				lock (screenLock)
				{
					screen = null;
					showing = false;
				}
			}
		}

		/// <summary>
		/// From here on the handle exists, so the static calls can post to the form.
		/// </summary>
		private void SplashScreenForm_Load(object sender, EventArgs e)
		{
			lock (screenLock)
			{
				screen = this;
				ShowLabel();
				if (closeRequested)
				{
					BeginInvoke(new MethodInvoker(Close));
				}
			}
		}

		private void ShowLabel()
		{
			statusLabel.Text = labelText;
		}
	}
}
