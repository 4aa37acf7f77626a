using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lorlerix.Logger;

namespace Lorlerix.Logger
{
    /// <summary>
    /// Error logger main form
    /// </summary>
    public partial class LoggerForm : Form
    {
        private Settings settings;
        private Config config;
        private LoggerApp logger;

        /// <summary>
        /// Create instance of logger
        /// </summary>
        /// <param name="_config">Configuration to use</param>
        /// <param name="settings">Settings </param>
        public LoggerForm(Config _config, Settings settings)
        {
            InitializeComponent();
            viewButton.Visible = false;

            this.settings = settings;
            this.config = _config;
            this.config.Changed += new EventHandler(ConfigChanged);
            this.addButton.Click += new EventHandler(OnAdd);
            this.editButton.Click += new EventHandler(OnEdit);
            this.removeButton.Click += new EventHandler(OnRemove);
            this.viewButton.Click += new EventHandler(OnView);

            this.inputBox.DoubleClick += new EventHandler(OnEdit);
            // The logger is created before OnTick is added to the timer cycle, so the first tick
            // always finds it set.
            logger = new LoggerApp(config, settings, false);
            IXMETRA.Timer.Current.AddCycle(new EventHandler(OnTick));
            IXMETRA.Timer.StartUI();
            UpdateList();
        }

        /// <summary>
        /// Form closing, shutdown sockets
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The logger is closed before the base closing handling runs.
            logger.OnClose();
            base.OnFormClosing(e);
        }
        
        /// <summary>
        /// Configuration has changed, update the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ConfigChanged(object sender, EventArgs args)
        {
            UpdateList();
        }

        /// <summary>
        /// Cycle event occurred, update logger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnTick(object sender, EventArgs args)
        {
            logger.OnTick();
        }

        /// <summary>
        /// Update the list of configurations to match the config.
        /// </summary>
        public void UpdateList()
        {
            // The list is rebuilt from config on every Changed event, so it always shows config's
            // entries in their enumeration order.
            inputBox.Items.Clear();
            foreach (InputConfig c in config)
            {
                inputBox.Items.Add(c);
            }
            inputBox.Update();
        }

        /// <summary>
        /// Add a new configuration to the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnAdd(object sender, EventArgs args)
        {
            InputConfig c = new InputConfig();
            // A cancelled dialog leaves config unchanged.
            if (!RunDialog("Add Input", c)) return;

            inputBox.Items.Add(c);
            config.Add(c);
            UpdateList();
        }

        /// <summary>
        /// Edit an existing configuration in the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnEdit(object sender, EventArgs args)
        {
            InputConfig c = inputBox.SelectedItem as InputConfig;
            if (c == null) return;
            // The dialog edits a copy, so Cancel leaves the listed entry untouched. Only on OK is
            // the copy passed to config.Update.
            InputConfig d = new InputConfig(c);
            if (!RunDialog("Edit Input", d)) return;
            config.Update(d);
            UpdateList();
        }

        /// <summary>
        /// Remove an existing configuration from the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnRemove(object sender, EventArgs args)
        {
            InputConfig c = inputBox.SelectedItem as InputConfig;
            if (c == null) return;

            // Only an explicit No aborts, and the box offers just Yes and No.
            if (MessageBox.Show("Are you sure you want to remove '" + c.Name + "'?", 
                "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;

            config.Remove(c);
            UpdateList();
        }

        /// <summary>
        /// Open the error log file in a window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnView(object sender, EventArgs args)
        {
            LogFileViewer c = new LogFileViewer();
            c.Path = settings.LoggingPath;
            c.ShowDialog();
        }

        /// <summary>
        /// Shows one dialog line per InputConfig member. Each third argument names the member that
        /// line edits, so it must follow any rename. Returns true only when the user presses OK.
        /// </summary>
        private bool RunDialog(string title, InputConfig input)
        {
            IXMETRA.Dialog dlg = new IXMETRA.Dialog(title, false);
            IXMETRA.Layout lay = dlg.Layout;
            lay.AddTextLine("Name", input, "Name");
            lay.AddTextLine("Host", input, "Host");
            lay.AddTextLine("Port", input, "Port");
            lay.AddEnumLine("Mode", input, "Mode");
            return dlg.ShowDialog() == DialogResult.OK;
        }
    }

}
