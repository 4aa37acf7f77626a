using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.SBX4;
using LBR1.Tests;
using Xunit;

namespace SBX4.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Runs body on an STA thread with the UI timer, as Program.Main does for the window.
        /// </summary>
        static void OnUIThread(Action body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    IXMETRA.Timer.InitUITimer(100.0);
                    IXMETRA.Timer.StartUI();
                    body();
                }
                catch (Exception e) { failure = e; }
                finally { IXMETRA.Timer.StopUI(); }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(60000), "timed out");
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        static bool PumpUntil(Func<bool> done, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        [Fact]
        public void SwitchingToAutomaticIsSentToTheReceiverAndSaved()
        {
            Ports ports = new Ports("MANUAL", 300.0, 200);
            List<string> saved = new List<string>();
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
                        ComboBox mode = (ComboBox)form.Controls["operatingMode"];
                        Control modeLabel = form.Controls["modeLabel"];
                        Control channelLabel = form.Controls["channelLabel"];
                        Control watchdogLabel = form.Controls["watchdogLabel"];
                        Assert.True(PumpUntil(() => modeLabel.Text == "Mode: MANUAL" && (string)mode.SelectedItem == "MANUAL"), "mode shown");
                        Assert.True(PumpUntil(() => channelLabel.Text.Contains("300.0 kHz, 200 bps")), "channel shown");
                        Assert.True(PumpUntil(() => watchdogLabel.Text == "Watchdog: Data"), "watchdog shown");

                        mode.SelectedItem = "AUTOMATIC";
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
