/*
 * Splash form that can be driven from any thread: each public method re-posts itself to the form's
 * UI thread with BeginInvoke when InvokeRequired, then shows, hides, updates or closes the form
 * there. Status text goes to stateLabel and error text to errorLabel, both via UpdateTextLabel,
 * which colours and recentres the label. An error can be shown for a limited time: UpdateErrorText
 * arms the WinForms timer, and timer_Tick clears the text. Closing is refused until
 * CloseSplashScreen sets CloseSplashScreenFlag, so only that call can close the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.Generic;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.Properties;
using System.Threading;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.Utils;


namespace Lorlerix.LD6
{
    public class SplashScreenForm : StaticLD6LCDForm
    {       
        /// <summary>
        /// These signatures match UpdateTextLabel and the parameterless public methods, so each
        /// method can pass itself to BeginInvoke when called off the UI thread.
        /// </summary>
        private delegate void LabelUpdateDelegate(Label label, string Text, TypeOfMessage tom);
        private delegate void NoArgumentsDelegate();

        /// <summary>
        /// Stays false until CloseSplashScreen runs, and while false SplashForm_FormClosing cancels
        /// every close request.
        /// </summary>
        bool CloseSplashScreenFlag = false;
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.stateLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.errorLabel = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // stateLabel
            // 
            this.stateLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.stateLabel.BackColor = System.Drawing.Color.White;
            this.stateLabel.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stateLabel.ForeColor = System.Drawing.Color.Green;
            this.stateLabel.Location = new System.Drawing.Point(0, 130);
            this.stateLabel.Name = "stateLabel";
            this.stateLabel.Size = new System.Drawing.Size(640, 29);
            this.stateLabel.TabIndex = 1;
            this.stateLabel.Text = "Waiting for Drive to Mount";
            this.stateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.BackColor = System.Drawing.Color.White;
            this.progressBar1.Location = new System.Drawing.Point(100, 176);
            this.progressBar1.MarqueeAnimationSpeed = 50;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(440, 43);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Image = global::Lorlerix.LD6.Properties.Resources.logo_clipped;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(640, 121);
            this.label2.TabIndex = 3;
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // errorLabel
            // 
            this.errorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errorLabel.BackColor = System.Drawing.Color.White;
            this.errorLabel.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.errorLabel.ForeColor = System.Drawing.Color.Green;
            this.errorLabel.Location = new System.Drawing.Point(100, 251);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(440, 230);
            this.errorLabel.TabIndex = 4;
            this.errorLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // timer
            // 
            this.timer.Interval = 15000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // SplashScreenForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.errorLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.stateLabel);
            this.Controls.Add(this.progressBar1);
            this.Name = "SplashScreenForm";
            this.Text = "SplashForm";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SplashForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Label stateLabel;
        private ProgressBar progressBar1;
        private Label label2;
        private Label errorLabel;
        /// <summary>
        /// Designer interval is 15000 ms, but UpdateErrorText overwrites it with the requested
        /// duration before enabling the timer.
        /// </summary>
        private System.Windows.Forms.Timer timer;



        #region Form methods
        public SplashScreenForm()
        {
            InitializeComponent();
            stateLabel.Parent = this;
            stateLabel.ForeColor = Color.Green;
            // Replaces the designer's TopMost value with one that depends on the inherited
            // canShrinkWindow flag.
            TopMost = !canShrinkWindow;
            Activate();
        }


        public void ShowSplashScreen()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new NoArgumentsDelegate(ShowSplashScreen));
                return;
            }

            Show();
            // Application.Run starts a message loop on the calling thread with this form as its
            // main form, so the call does not return until the form closes.
            Application.Run(this);
        }

        public void ShowWindow()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new NoArgumentsDelegate(ShowWindow));
                return;
            }

            Show();
        }

        public void HideWindow()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new NoArgumentsDelegate(HideWindow));
                return;
            }

            Hide();
        }

        public void CloseSplashScreen()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new NoArgumentsDelegate(CloseSplashScreen));
                return;
            }

            // The flag must be set before Close, or the FormClosing handler would cancel this
            // close too.
            CloseSplashScreenFlag = true;

            Close();
        }

        /// <summary>
        /// Update status text to display progress on splash screen
        /// </summary>
        /// <param name="text">Text to display</param>
        public void UpdateStatusText(string text)
        {
            UpdateTextLabel(stateLabel, text, TypeOfMessage.Green);
        }

        public void UpdateProgress()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new NoArgumentsDelegate(UpdateProgress));
                return;
            }

            // Steps the value by 10 and wraps past the maximum; with the default range of 0 to
            // 100, a value of 100 becomes 110, which exceeds the maximum and resets to 0.
            int val = progressBar1.Value + 10;

            if (val > progressBar1.Maximum)
                val = progressBar1.Minimum;

            progressBar1.Value = val;
        }

        /// <summary>
        /// Update the status display with text and a status.
        /// </summary>
        /// <param name="text">Text to display.</param>
        /// <param name="tom">Status of the text.</param>
        public void UpdateStatusTextWithStatus(string text, TypeOfMessage tom)
        {
            UpdateTextLabel(stateLabel, text, tom);
        }

        /// <summary>
        /// Update the error display with text.
        /// </summary>
        /// <param name="text">Text to display.</param>
        public void UpdateErrorText(string text, TimeSpan duration)
        {
            UpdateTextLabel(errorLabel, text, TypeOfMessage.Red);

            // A zero duration leaves the error text on screen with no timer, which is also how
            // timer_Tick clears the text without re-arming.
            if (duration != TimeSpan.Zero)
            {
                // The duration is converted to whole milliseconds; for example, 5 seconds becomes
                // an interval of 5000.
                timer.Interval = (int)duration.TotalMilliseconds;
                timer.Enabled = true;
            }
        }

        /// <summary>
        /// Update text display with specified status and arguments.
        /// </summary>
        /// <param name="label">Label to update.</param>
        /// <param name="text">Text to display.</param>
        /// <param name="tom">Status of the text.</param>
        private void UpdateTextLabel(Label label, string text, TypeOfMessage tom)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new LabelUpdateDelegate(UpdateTextLabel), label, text, tom);
                return;
            }

            // Only the three listed message types change the colour; any other value keeps the
            // label's current colour.
            switch (tom)
            {
                case TypeOfMessage.Red :
                    {
                        label.ForeColor = Color.Red;
                        break;
                    }
                case TypeOfMessage.Orange:
                    {
                        label.ForeColor = Color.Orange;
                        break;
                    }
                case TypeOfMessage.Green:
                    {
                        label.ForeColor = Color.Green;
                        break;
                    }
            }

            label.Text = text;
            // Centres the label horizontally; errorLabel, 440 wide on a 640-wide form, gets Left =
            // (640 - 440) / 2 = 100.
            label.Left = (Width - label.Width) / 2;
        }
        #endregion

        private void SplashForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!CloseSplashScreenFlag)
            {
                e.Cancel = true;
            }


        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Disabling first makes the clear happen once instead of repeating on every interval.
            timer.Enabled = false;
            UpdateErrorText("", TimeSpan.Zero);
        }
    }
}
