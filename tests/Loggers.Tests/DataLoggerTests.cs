/*
 * Tests the data logger's window and its ALF files by driving LoggerForm on a UI thread and
 * reading private fields by reflection. Field fetches a non-public instance field by name. View
 * loads an ALF file into a LogFileControl and returns its decoded text lines, so recorded content
 * is checked in the form the viewer shows. NewSettings points the logging and configuration paths
 * into the test folder, and each test removes that folder in finally, ignoring any error in doing
 * so.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using IXMETRA;
using Action = System.Action;
using IXMETRA.IO;
using Lorlerix.Logger;
using Xunit;

namespace Loggers.Tests
{
    public class DataLoggerTests
    {
        static T Field<T>(object owner, string name)
        {
            // Looks the field up on the owner's runtime type only, not on its base types.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static List<string> View(string path)
        {
            LogFileControl control = new LogFileControl();
            // Setting Path makes the control read the file; its private contents list then holds
            // the lines it shows.
            control.Path = path;
            return Field<List<string>>(control, "contents");
        }

        static Settings NewSettings(string dir)
        {
            Settings settings = Support.Unbuilt<Settings>();
            settings.WriteEverySeconds = 1;
            settings.LoggingIntervalMinutes = 30;
            settings.RollingIntervalDays = 2;
            settings.LoggingPath = Path.Combine(dir, "Archive");
            settings.ConfigPath = Path.Combine(dir, "Logger.xml");
            return settings;
        }

        [Fact]
        public void AddedInputIsRecordedIntoAnAlfFile()
        {
            string dir = Support.TempDir();
            // This listener stands in for the input source that the logger is expected to connect
            // to.
            TcpListener source = new TcpListener(IPAddress.Loopback, 0);
            source.Start();
            int port = ((IPEndPoint)source.LocalEndpoint).Port;
            byte[] payload = Encoding.ASCII.GetBytes("$GPGGA,LOGGED*00\r\n");
            try
            {
                Settings settings = NewSettings(dir);
                Config config = new Config();
                Support.OnUI(() =>
                {
                    using (LoggerForm form = new LoggerForm(config, settings))
                    {
                        form.Show();
                        InputConfig input = new InputConfig();
                        input.Name = "GNSS feed";
                        input.Host = "127.0.0.1";
                        input.Port = port;
                        input.Mode = InputMode.GNSS;
                        // Adding to config also shows up in the form's input list, which the next
                        // line checks.
                        config.Add(input);
                        Assert.Single(Field<ListBox>(form, "inputBox").Items);

                        // Pending becomes true once the logger's connection is waiting to be
                        // accepted, within 10 s.
                        Assert.True(Support.PumpUntil(() => source.Pending(), 10), "logger did not connect to the input");
                        using (TcpClient feed = source.AcceptTcpClient())
                        {
                            feed.GetStream().Write(payload, 0, payload.Length);
                            // A condition that is never true pumps the UI for a full second,
                            // giving the logger time to record the payload.
                            Support.PumpUntil(() => false, 1.0);
                        }
                        form.Close();
                    }
                });

                // Exactly one ALF file is expected under the archive path once the form is closed.
                string[] files = Directory.GetFiles(settings.LoggingPath, "*.alf");
                Assert.Single(files);
                List<string> lines = View(files[0]);
                Assert.DoesNotContain("Error Parsing File", lines);
                Assert.Contains("\t\tName = GNSS feed", lines);
                // At most the first 20 characters are expected in the line; this payload is 18
                // bytes, so the whole text including CR and LF is expected.
                Assert.Contains("\t" + Encoding.ASCII.GetString(payload, 0, 20 < payload.Length ? 20 : payload.Length), lines);
            }
            finally
            {
                source.Stop();
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void ViewerDecodesRecordsAfterAnEmptyDataRecord()
        {
            string dir = Support.TempDir();
            try
            {
                Support.OnUI(() =>
                {
                    // The writer is created with a zero-GB disk space value and a one-second
                    // interval; its files go to dir.
                    ALFWriter writer = new ALFWriter(DiskSpace.FromGB(0), TimeSpan.FromSeconds(1));
                    writer.Path = dir;
                    BytesHandler handler = writer.AddIOStream("RTCM input", new Index(0, 107, 101, 0));
                    writer.StartLogging();
                    // An empty Bytes writes a data record with no payload ahead of the real one.
                    handler(new Bytes());
                    Bytes later = new Bytes();
                    later.Add(Encoding.ASCII.GetBytes("AB"));
                    handler(later);
                    writer.StopLogging();
                });

                string[] files = Directory.GetFiles(dir, "*.alf");
                Assert.Single(files);
                List<string> lines = View(files[0]);
                Assert.DoesNotContain("Error Parsing File", lines);
                Assert.Contains("\t\tName = RTCM input", lines);
                // The viewer shows the record both as decimal byte values (65 and 66 for "AB") and
                // as text.
                Assert.Contains("\t65, 66", lines);
                Assert.Contains("\tAB", lines);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void RemovingAnInputAsksAndNoKeepsIt()
        {
            string dir = Support.TempDir();
            try
            {
                Config config = new Config();
                InputConfig input = new InputConfig();
                input.Name = "TTP feed";
                input.Port = Support.FreePort();
                input.Mode = InputMode.TTP;
                config.Add(input);
                Support.OnUI(() =>
                {
                    using (LoggerForm form = new LoggerForm(config, NewSettings(dir)))
                    {
                        form.Show();
                        ListBox inputBox = Field<ListBox>(form, "inputBox");
                        Button removeButton = Field<Button>(form, "removeButton");

                        foreach (string answer in new[] { "No", "Yes" })
                        {
                            string asked = null;
                            // A WinForms timer ticks on this UI thread, so it still fires while
                            // the modal confirmation box blocks PerformClick below.
                            System.Windows.Forms.Timer clicker = new System.Windows.Forms.Timer();
                            clicker.Interval = 100;
                            clicker.Tick += (s, e) =>
                            {
                                // Finds the box by its title, records its first label text, and
                                // clicks the button whose text, with any & mnemonic marker
                                // removed, equals the answer.
                                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Confirmation");
                                if (box == null) return;
                                clicker.Stop();
                                asked = box.Controls.OfType<Label>().Select(l => l.Text).FirstOrDefault() ?? string.Empty;
                                box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
                            };
                            inputBox.SelectedIndex = 0;
                            clicker.Start();
                            // Returns only after the timer has answered the box.
                            removeButton.PerformClick();
                            clicker.Stop();
                            // Shows that the box appeared for this answer.
                            Assert.NotNull(asked);
                            if (answer == "No")
                            {
                                Assert.Single(config);
                                Assert.Single(inputBox.Items);
                            }
                        }
                        // After "No" kept the input, "Yes" removed it from both the config and the
                        // list.
                        Assert.Empty(config);
                        Assert.Empty(inputBox.Items);
                        form.Close();
                    }
                });
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }
    }
}
