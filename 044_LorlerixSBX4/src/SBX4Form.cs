/*
 * Shows the receiver state from an SBX4Driver and sends the user's mode and manual-channel choices
 * back to it. The form reads driver.CorrectionDeviceConfig on a UI timer and uses no device
 * events, so the labels, the mode box and the manual editor are all rewritten in OnRefresh.
 * Choosing a mode sets the device's OperatingMode, and Tune sends an updated channel through
 * UpdateChannel. The fromProgram flag links the refresh and the mode handler: it keeps the
 * refresh's own change of the mode box from being sent back to the device as a user choice.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.SBX4
{
    /// <summary>
    /// The window of the SBX-4 program: it shows the receiver's mode, active channel and
    /// watchdog, and sets AUTOMATIC/MANUAL and the manual channel.
    /// </summary>
    public class SBX4Form : Form
    {
        private SBX4Driver driver;

        /// <summary>
        /// Set while the code itself changes the mode box, so the selection is not sent back.
        /// </summary>
        private bool fromProgram;

        private Label modeLabel;
        private Label channelLabel;
        private Label watchdogLabel;
        private ComboBox operatingMode;
        private TextBox manualFrequency;
        private ComboBox manualRate;
        private Button manualTune;

        public SBX4Form()
        {
            InitializeComponent();

            Text = "SBX4 Controller (" + Settings.App.Mode.ToString() + " link)";

            // The driver runs on the same UI timer as the refresh, so the device is read and
            // changed on the UI thread.
            driver = new SBX4Driver(IXMETRA.Timer.UI);

            // OnRefresh is repeated for this window with an interval of 500. Every displayed value
            // comes from this polling.
            IXMETRA.Timer.UI.RepeatOnWindow(this, 500, OnRefresh);
        }

        private void InitializeComponent()
        {
            modeLabel = new Label();
            channelLabel = new Label();
            watchdogLabel = new Label();
            operatingMode = new ComboBox();
            manualFrequency = new TextBox();
            manualRate = new ComboBox();
            manualTune = new Button();

            SuspendLayout();

            modeLabel.Name = "modeLabel";
            channelLabel.Name = "channelLabel";
            watchdogLabel.Name = "watchdogLabel";
            operatingMode.Name = "operatingMode";
            manualFrequency.Name = "manualFrequency";
            manualRate.Name = "manualRate";
            manualTune.Name = "manualTune";

            modeLabel.SetBounds(12, 12, 360, 20);
            channelLabel.SetBounds(12, 36, 360, 36);
            watchdogLabel.SetBounds(12, 76, 360, 20);

            operatingMode.SetBounds(12, 104, 120, 21);
            operatingMode.DropDownStyle = ComboBoxStyle.DropDownList;
            operatingMode.Items.AddRange(new object[] { "MANUAL", "AUTOMATIC" });
            operatingMode.SelectedIndexChanged += OperatingModeSelected;

            manualFrequency.SetBounds(12, 136, 80, 20);
            manualRate.SetBounds(100, 136, 60, 21);
            manualRate.DropDownStyle = ComboBoxStyle.DropDownList;
            manualRate.Items.AddRange(new object[] { 50, 100, 200 });
            manualTune.SetBounds(168, 135, 80, 23);
            manualTune.Text = "Tune";
            manualTune.Click += ManualTuneClicked;

            ClientSize = new System.Drawing.Size(384, 172);
            Controls.AddRange(new Control[] { modeLabel, channelLabel, watchdogLabel, operatingMode, manualFrequency, manualRate, manualTune });
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            ResumeLayout(false);
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            ICorrectionDeviceConfig device = driver.CorrectionDeviceConfig;

            modeLabel.Text = "Mode: " + device.OperatingMode;

            // On the first refresh nothing is selected, so the null selection differs from the
            // device mode and the box and editor are filled.
            if (operatingMode.SelectedItem as string != device.OperatingMode)
            {
                // The flag stays set only around the assignment, so OperatingModeSelected returns
                // early and does not send the device's own mode back as a request.
                fromProgram = true;
                operatingMode.SelectedItem = device.OperatingMode;
                fromProgram = false;

                // The manual editor takes the channel the receiver is on whenever the mode changes.
                IChannel active = device.ActiveChannel;
                if (active != null)
                {
                    manualFrequency.Text = active.Frequency.ToString("0.0", CultureInfo.InvariantCulture);
                    manualRate.SelectedItem = active.TransmissionRate;
                }
            }

            // The frequency, rate and Tune controls are usable only when the device reports
            // exactly "MANUAL". Every other mode string disables them.
            bool manual = device.OperatingMode == "MANUAL";
            manualFrequency.Enabled = manualRate.Enabled = manualTune.Enabled = manual;

            IChannel channel = device.ActiveChannel;
            if (channel != null)
            {
                // With no reference station, the second line of the channel label is left empty.
                string station = channel.ReferenceStation == null ? "" : channel.ReferenceStation.Name;
                channelLabel.Text = string.Format(CultureInfo.InvariantCulture,
                    "Channel {0}: {1:0.0} kHz, {2} bps, {3} {4}, SNR {5} {6}{7}{8}",
                    channel.ChannelID, channel.Frequency, channel.TransmissionRate,
                    channel.SignalStrength, channel.SignalStrengthUnits, channel.SNRatio, channel.SNRatioUnits,
                    Environment.NewLine, station);
            }

            IWatchDog watchDog = device.WatchDog;
            string status = "";
            // A status index at or past the end of the code list leaves the watchdog text blank
            // instead of throwing.
            if (watchDog != null && watchDog.StatusCodes != null && watchDog.Status < watchDog.StatusCodes.Length)
            {
                status = watchDog.StatusCodes[watchDog.Status];
            }
            watchdogLabel.Text = "Watchdog: " + status;
        }

        private void OperatingModeSelected(object sender, EventArgs args)
        {
            if (fromProgram || operatingMode.SelectedItem == null)
                return;

            // Only a user selection gets here, and the chosen text becomes the device's requested
            // mode.
            driver.CorrectionDeviceConfig.OperatingMode = (string)operatingMode.SelectedItem;
        }

        private void ManualTuneClicked(object sender, EventArgs args)
        {
            ICorrectionDeviceConfig device = driver.CorrectionDeviceConfig;
            double frequency;

            // Nothing is sent unless there is an active channel, a rate is chosen and the
            // frequency parses in invariant format. For example, "283.5" parses, while "283,5"
            // fails because NumberStyles.Float does not allow group separators.
            if (device.ActiveChannel == null || manualRate.SelectedItem == null
                || !double.TryParse(manualFrequency.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out frequency))
                return;

            // The new channel is built from the active channel, and only the frequency and rate
            // are replaced before it goes to UpdateChannel.
            StdChannel channel = new StdChannel(device.ActiveChannel);
            channel.Frequency = frequency;
            // The rate list holds boxed ints, so the selected item unboxes directly to int.
            channel.TransmissionRate = (int)manualRate.SelectedItem;
            device.UpdateChannel(channel);
        }
    }
}
