/*
 * Runs the HF/MF window against a device listening on the control port that answers IDENT and MSK
 * queries. Every Settings port is pointed at loopback, and the form runs on its own STA thread;
 * the test reads and sets the form's private controls through Invoke. It checks both summaries,
 * that an unsolicited MSK report refreshes the channel 2 editor, and the exact $GPMSK commands
 * sent for manual retuning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.SolviTix;
using Xunit;

namespace CorrectionDevices.Tests
{
    public class HFMFFormTests
    {
        /// <summary>
        /// Reads a private field by reflection; a misspelled name gives a null FieldInfo and so a
        /// NullReferenceException, and a field of another type makes the cast throw.
        /// </summary>
        static T Control<T>(Form form, string name)
        {
            return (T)typeof(HFMFForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void WindowShowsTheBoxAndTunesAChannel()
        {
            Encoding ascii = Encoding.ASCII;
            string ident = "$PDAS,IDENT,2,1,0,BL1.02*58\r\n$PDAS,IDENT,2,0,0,FW3.41*43\r\n";
            // Channel 2 reports a rate the window does not offer.
            string msk = "$CRMSK,313.5,M,200,M,,1*6D\r\n$CRMSK,298.5,M,150,M,,2*6A\r\n";
            List<string> lines = new List<string>();
            // Takes each complete line from pending, records it and queues the canned replies for
            // it; a trailing partial line stays in pending for the next call.
            Func<List<byte>, List<byte[]>> respond = pending =>
            {
                List<byte[]> replies = new List<byte[]>();
                int end;
                while ((end = pending.IndexOf((byte)'\n')) >= 0)
                {
                    // Trim drops the CR before the LF, so recorded lines carry no line end, which
                    // is what got compares against.
                    string line = ascii.GetString(pending.Take(end).ToArray()).Trim();
                    pending.RemoveRange(0, end + 1);
                    // lines is locked because respond and got can run on different threads.
                    lock (lines) lines.Add(line);
                    if (line.StartsWith("$PDAS,IDENT")) replies.Add(ascii.GetBytes(ident));
                    if (line.StartsWith("$GPCRQ,MSK")) replies.Add(ascii.GetBytes(msk));
                }
                return replies;
            };
            Func<string, bool> got = l => { lock (lines) return lines.Contains(l); };

            // Every port gets a free loopback port, so nothing the window opens collides with
            // other listeners; only the control port has a device behind it.
            int boxPort = Loopback.FreePort();
            Settings.App.Mode = RunMode.Direct;
            Settings.App.HostName = "127.0.0.1";
            Settings.App.ControlPort = boxPort;
            Settings.App.Data1Port = Loopback.FreePort();
            Settings.App.RemotePort = Loopback.FreePort();
            Settings.App.LoggingPort = Loopback.FreePort();
            Settings.App.GGAHost = "127.0.0.1";
            Settings.App.GGAPort = Loopback.FreePort();
            Settings.App.EventLogHost = "127.0.0.1";
            Settings.App.EventLogPort = Loopback.FreePort();
            Settings.App.StationsPath = Loopback.Data("stations.csv");

            // The using block disposes the device only after the finally block has closed the
            // window.
            using (FakeDevice device = new FakeDevice(boxPort, respond))
            {
                HFMFForm form = null;
                List<Exception> errors = new List<Exception>();
                // The form is created and run on a thread of its own with a message loop; as a
                // background thread it cannot keep the process alive if the window never closes.
                Thread ui = new Thread(() =>
                {
                    Application.ThreadException += (s, e) => errors.Add(e.Exception);
                    IXMETRA.Timer.InitUITimer(100.0);
                    IXMETRA.Timer.StartUI();
                    form = new HFMFForm();
                    Application.Run(form);
                    IXMETRA.Timer.StopUI();
                });
                // Windows Forms needs a single-threaded apartment for the thread that runs the
                // form.
                ui.SetApartmentState(ApartmentState.STA);
                ui.IsBackground = true;
                ui.Start();
                try
                {
                    // Invoke needs the form's handle, so the first wait checks form and
                    // IsHandleCreated before it calls onUI.
                    Func<Func<string>, string> onUI = f => (string)form.Invoke(f);
                    // The firmware line comes from the second IDENT sentence, so waiting for it
                    // means waiting for the whole reply.
                    Assert.True(Loopback.Until(() => form != null && form.IsHandleCreated
                        && onUI(() => Control<TextBox>(form, "deviceSummary").Text).Contains("Firmware Version = FW3.41"), 20000), "device summary never filled");
                    string summary = onUI(() => Control<TextBox>(form, "deviceSummary").Text);
                    Assert.Contains("Name = Norvevo HF/MF", summary);
                    Assert.Contains("Current Mode = MF AUTODIST", summary);
                    // The frequency shown is channel 2's 298.5 from the MSK reply, not channel 1's
                    // 313.5.
                    Assert.True(Loopback.Until(() => onUI(() => Control<TextBox>(form, "channelSummary").Text).Contains("Current Frequency = 298.5 kHz (MF)"), 10000));
                    Assert.Contains("Current Station  = Cap Sud", onUI(() => Control<TextBox>(form, "channelSummary").Text));

                    // The device retunes channel 2 by itself; the window only filled the editor, so it follows.
                    device.Send(ascii.GetBytes("$CRMSK,301.5,M,150,M,,2*6B\r\n"));
                    Assert.True(Loopback.Until(() => onUI(() => Control<TextBox>(form, "channel2Frequency").Text) == "301.5", 10000), "editor not refreshed");

                    // Manual mode enables the channel editors.
                    form.Invoke((MethodInvoker)(() => Control<ComboBox>(form, "operatingMode").SelectedItem = "MF MANUAL"));
                    // The editors are enabled some time after the mode changes, so Enabled is
                    // polled for up to 15 seconds.
                    Assert.True(Loopback.Until(() => (bool)form.Invoke((Func<bool>)(() => Control<GroupBox>(form, "channel1Group").Enabled)), 15000), "editors stay disabled");

                    form.Invoke((MethodInvoker)(() =>
                    {
                        Control<TextBox>(form, "channel1Frequency").Text = "287.5";
                        // The rate is selected as the int 100, the value that must appear in the
                        // $GPMSK command for channel 1.
                        Control<ComboBox>(form, "channel1Rate").SelectedItem = 100;
                        Control<Button>(form, "channel1Update").PerformClick();
                    }));
                    // got compares whole trimmed lines, so the command must carry nothing after
                    // the channel number.
                    Assert.True(Loopback.Until(() => got("$GPMSK,287.5,M,100,M,,1"), 10000), "no $GPMSK for channel 1");

                    // Channel 2's rate (150) is not in the list: Update keeps the device's rate.
                    form.Invoke((MethodInvoker)(() =>
                    {
                        Control<TextBox>(form, "channel2Frequency").Text = "300.5";
                        Control<Button>(form, "channel2Update").PerformClick();
                    }));
                    // On failure the message lists the types of exceptions caught on the UI
                    // thread; otherwise a handler error would only show up as a timeout.
                    Assert.True(Loopback.Until(() => got("$GPMSK,300.5,M,150,M,,2"), 10000), "no $GPMSK for channel 2: " + string.Join(" | ", errors.Select(e => e.GetType().Name)));
                    // An exception from a click handler fails the test even if the commands went
                    // out.
                    Assert.Empty(errors);
                }
                finally
                {
                    // Closing through Invoke ends Application.Run, after which the UI thread stops
                    // the UI timer and exits; Join waits for it at most five seconds.
                    if (form != null) form.Invoke((MethodInvoker)(() => form.Close()));
                    ui.Join(5000);
                }
            }
        }
    }
}
