using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Install
{
    /// <summary>
    /// The installer window: loads the script, runs its steps on a worker thread and shows the log
    /// as it is written. In batch mode it starts at once and closes when done; otherwise Start runs
    /// it and Close ends it.
    /// </summary>
    public class Install : Form
    {
        private readonly string transactionFile;
        private readonly string folder;
        private readonly TextBox logBox = new TextBox();
        private readonly Label statusLabel = new Label();
        private readonly Button startButton = new Button();
        private readonly Button closeButton = new Button();
        private Installer installer;

        public Install(bool frameless, string transactionFile, string folder)
        {
            this.transactionFile = transactionFile;
            this.folder = folder;

            Text = "Install";
            ClientSize = new Size(640, 400);
            if (frameless)
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }

            logBox.Multiline = true;
            logBox.ReadOnly = true;
            logBox.WordWrap = false;
            logBox.ScrollBars = ScrollBars.Both;
            logBox.Dock = DockStyle.Fill;

            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 36;
            statusLabel.Dock = DockStyle.Fill;
            statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            startButton.Text = "Start";
            startButton.Dock = DockStyle.Right;
            startButton.Enabled = false;
            startButton.Click += delegate { StartInstall(); };
            closeButton.Text = "Close";
            closeButton.Dock = DockStyle.Right;
            closeButton.Click += delegate { Close(); };
            bottom.Controls.Add(statusLabel);
            bottom.Controls.Add(startButton);
            bottom.Controls.Add(closeButton);

            Controls.Add(logBox);
            Controls.Add(bottom);

            Utils.LogEntry += OnLogEntry;
            FormClosed += delegate { Utils.LogEntry -= OnLogEntry; };
            Shown += delegate { LoadScript(); };
        }

        public bool BatchMode { get; set; }
        public bool AutoReboot { get; set; }
        public bool Interactive { get; set; }
        public bool AutoRewind { get; set; }

        private void LoadScript()
        {
            try
            {
                installer = Installer.Load(transactionFile, folder);
            }
            catch (Exception e)
            {
                Utils.Log(LogVerbosity.Summary, "Unable to load script '" + transactionFile + "': " + e.Message);
                statusLabel.Text = "Script could not be loaded";
                if (BatchMode)
                    Close();
                return;
            }
            statusLabel.Text = installer.Transactions.Count + " steps in " + transactionFile;
            if (BatchMode)
                StartInstall();
            else
                startButton.Enabled = true;
        }

        private void StartInstall()
        {
            startButton.Enabled = false;
            closeButton.Enabled = false;
            statusLabel.Text = "Installing...";
            installer.AutoRewind = AutoRewind;
            if (Interactive)
                installer.StepFailed = AskUser;
            Thread worker = new Thread(RunInstaller);
            worker.IsBackground = true;
            worker.Start();
        }

        private void RunInstaller()
        {
            bool succeeded;
            try
            {
                succeeded = installer.Run();
            }
            catch (Exception e)
            {
                Utils.Log(LogVerbosity.Summary, "Install aborted: " + e);
                succeeded = false;
            }
            Utils.Log(LogVerbosity.Summary, succeeded ? "Install succeeded" : "Install failed");
            BeginInvoke(new Action<bool>(Finished), succeeded);
        }

        private void Finished(bool succeeded)
        {
            statusLabel.Text = (succeeded ? "Install succeeded" : "Install failed") + (AutoReboot ? ", restarting" : "");
            closeButton.Enabled = true;
            if (BatchMode)
                Close();
        }

        private DialogResult AskUser(Transaction step, Exception error)
        {
            return (DialogResult)Invoke(new Func<DialogResult>(() => MessageBox.Show(this,
                "Step '" + step + "' failed:\n" + error.Message, "Install", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error)));
        }

        private void OnLogEntry(string line)
        {
            if (IsHandleCreated)
                BeginInvoke(new Action(() => logBox.AppendText(line + Environment.NewLine)));
        }
    }
}
