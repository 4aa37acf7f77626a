using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LBR1.Tests;
using Xunit;
using static LBR1.Tests.Loopback;

namespace VDPAux.Tests
{
    public class WindowTests
    {
        static int Inked(Control panel)
        {
            using (Bitmap bitmap = new Bitmap(panel.Width, panel.Height))
            {
                panel.DrawToBitmap(bitmap, new Rectangle(0, 0, panel.Width, panel.Height));
                int n = 0;
                for (int x = 0; x < bitmap.Width; x += 2)
                    for (int y = 0; y < bitmap.Height; y += 2)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        // A pixel counts as inked when R+G+B is below 600 out of 765, so white and
                        // near-white background is left out.
                        if (c.R + c.G + c.B < 600) n++;
                    }
                return n;
            }
        }

        [Fact]
        public void LoadShowsTheDecodedFramesAndOverrideWithSbasSwitchesTheOutputToTheAsteRx()
        {
            LoopbackSettings.FreePorts();
            Settings s = Settings.App;
            string dir = Loopback.TempDir();
            string positionInfo = Path.Combine(dir, "PositionInfo.txt");
            // Maps the fixed path to a file in the temp folder, which the test then reads to see
            // decoded solutions.
            IXMETRA.QuickFile.SetKnownPath(@"C:\Lorlerix\Glonass\PositionInfo.txt", positionInfo);
            IXMETRA.QuickFile.SetKnownPath(@"C:\Lorlerix\Glonass\AlmInfo.txt", Path.Combine(dir, "AlmInfo.txt"));
            using (new StandIn(s.InPort, "--play dm-solutions.bin --interval 300 --loop"))
            using (new StandIn(s.RtmfvcGGAInPort, "--play nmea-lorlerix.nmea --interval 300 --loop"))
            using (new StandIn(s.AsteRxNMEAInPort, "--play nmea-asterx.nmea --interval 300 --loop"))
            using (new StandIn(s.AsteRxPositionInPort, "--play asterx-sbas.bin --interval 300 --loop"))
            {
                OnUIThread(() =>
                {
                    VPDAuxForm form = new VPDAuxForm();
                    form.Show();
                    Control panel = form.Controls["ioScroller"];
                    Button load = (Button)form.Controls["loadButton"];
                    CheckBox over = (CheckBox)form.Controls["cbOverride"];
                    CheckBox sbas = (CheckBox)form.Controls["cbSBASTest"];
                    using (Client positions = new Client(s.OutPort))
                    {
                        // Counted before Load so that the later count can be compared with the
                        // empty panel.
                        int blank = Inked(panel);
                        load.PerformClick();
                        Assert.Equal("Stop", load.Text);
                        // PumpUntil is used instead of a plain wait because this is the form's own
                        // thread, and the form has to keep processing messages.
                        Assert.True(PumpUntil(() => File.Exists(positionInfo) && File.ReadAllLines(positionInfo).Length >= 2), "decoded solutions");
                        Assert.True(PumpUntil(() => positions.Sets.Any(x => x.NmrPosition == 2)), "Lorlerix set");
                        Assert.True(Inked(panel) > blank, "the frames are shown");
                        Assert.False(sbas.Checked);

                        over.Checked = true;
                        sbas.Checked = true;
                        Thread.Sleep(1200);
                        PumpUntil(() => false, 1500);
                        // Clearing after the wait drops the sets received before the switch, so
                        // the next assertions see only the output that follows it.
                        positions.Clear();
                        Assert.True(PumpUntil(() => positions.Sets.Count >= 2), "AsteRx sets");
                        Assert.All(positions.Sets, x => Assert.Equal(1, x.NmrPosition));

                        load.PerformClick();
                        Assert.Equal("Load...", load.Text);
                    }
                    form.Close();
                });
            }
            Directory.Delete(dir, true);
        }
    }
}
