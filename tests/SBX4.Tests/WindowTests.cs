using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.SBX4;
using LBR1.Tests;
using Xunit;
using static LBR1.Tests.Loopback;

namespace SBX4.Tests
{
    public class WindowTests
    {
        [Fact]
        public void SwitchingToAutomaticIsSentToTheReceiverAndSaved()
        {
            Ports ports = new Ports("MANUAL", 300.0, 200);
            List<string> saved = new List<string>();
            // Records the startup mode at each settings change. It is unsubscribed in finally
            // because every test shares Settings.App.
            EventHandler record = (s, e) => saved.Add(Settings.App.StartupMode);
            using (StandIn beacon = new StandIn(ports.Control, "--replies sbx4.replies"))
            {
                Settings.App.SettingsChanged += record;
                try
                {
                    OnUIThread(() =>
                    {
                        SBX4Form form = new SBX4Form();
                        form.Show();
                        // Controls are looked up by name, so renaming one in the form makes this
                        // cast or the later label reads fail.
                        ComboBox mode = (ComboBox)form.Controls["operatingMode"];
                        Control modeLabel = form.Controls["modeLabel"];
                        Control channelLabel = form.Controls["channelLabel"];
                        Control watchdogLabel = form.Controls["watchdogLabel"];
                        Assert.True(PumpUntil(() => modeLabel.Text == "Mode: MANUAL" && (string)mode.SelectedItem == "MANUAL"), "mode shown");
                        Assert.True(PumpUntil(() => channelLabel.Text.Contains("300.0 kHz, 200 bps")), "channel shown");
                        Assert.True(PumpUntil(() => watchdogLabel.Text == "Watchdog: Data"), "watchdog shown");

                        mode.SelectedItem = "AUTOMATIC";
                        // The automatic mode is sent with empty frequency and rate fields and A
                        // flags.
                        Assert.True(PumpUntil(() => beacon.Log.Contains("received $GPMSK,,A,,A")), "sent");
                        Assert.Contains("AUTOMATIC", saved);
                        form.Close();
                    });
                }
                finally
                {
                    Settings.App.SettingsChanged -= record;
                }
            }
        }
    }
}
