/*
 * Dialog that lets the user pick a log file and shows it in a LogFileControl placed inside a
 * scrolling panel. The Browse button and the Path property both go through SetPath, which ignores
 * empty or unchanged paths, turns a folder into the first .alf file found in it, and then passes
 * the path to the text box and to the control.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IXMETRA.IO;

namespace Lorlerix.Logger
{
    /// <summary>
    /// Form to view logger messages
    /// </summary>
    public partial class LogFileViewer : Form
    {
        string path;
        LogFileControl inPanel;

        /// <summary>
        /// Constructor
        /// </summary>
        public LogFileViewer()
        {
            InitializeComponent();

            inPanel = new LogFileControl();
            // Starting size only; the control resizes its height to its text on paint.
            inPanel.Size = new Size(1000, 1000);
            inPanel.BackColor = Color.White;
            panel.Controls.Add(inPanel);
            panel.AutoScroll = true;
            panel.BorderStyle = BorderStyle.Fixed3D;

            this.browseButton.Click += new EventHandler(OnBrowse);
            // Non-null starting value so the comparison in SetPath has a string to compare
            // against; the empty path passed next returns at once.
            path = "void";
            SetPath(string.Empty);
        }

        /// <summary>
        /// Browse button selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnBrowse(object sender, EventArgs args)
        {
            FileDialog dlg = new OpenFileDialog();
            // The dialog opens at the current path, which after a folder with no .alf files is
            // that folder.
            dlg.FileName = path;
            dlg.Filter = "ALF Logfiles (*.alf)|*.alf|All files (*.*)|*.*";
            if (dlg.ShowDialog() != DialogResult.OK) return;
            SetPath(dlg.FileName);
        }

        /// <summary>
        /// Get a new path for the error log
        /// </summary>
        public string Path
        {
            get { return path; }
            set { SetPath(value); }
        }

        /// <summary>
        /// Set a new path for the error log
        /// </summary>
        /// <param name="newPath"></param>
        public void SetPath(string newPath)
        {
            if (string.IsNullOrEmpty(newPath)) return;
            // Case-insensitive match with the current path skips rereading the same file.
            if (path.Equals(newPath, StringComparison.CurrentCultureIgnoreCase)) return;
            if (Directory.Exists(newPath))
            {
                // A folder is replaced by the first .alf file GetFiles returns; with none, the
                // folder is stored and the browse dialog opens there, and an OK there calls
                // SetPath again.
                string[] files = Directory.GetFiles(newPath, "*.alf");
                if (files.Length > 0)
                    newPath = files[0];
                else
                {
                    this.path = newPath;
                    OnBrowse(this, EventArgs.Empty);
                    return;
                }
            }

            this.path = newPath;
            logFilename.Text = path;
            inPanel.Path = path;
        }
    }
 }
