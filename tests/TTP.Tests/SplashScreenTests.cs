/*
 * Checks that the splash screen appears with the last label sent and then goes away, when it is
 * driven only through static calls made from a thread that is not its own. The test finds the open
 * screen through Application.OpenForms and reads its single label and its visibility with Invoke
 * on the screen's thread. It polls each condition every 20 ms for up to 10 s, because the static
 * calls give no sign of when the screen has acted on them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.Device.Generic.UI;
using Xunit;

namespace TTP.Tests
{
    public class SplashScreenTests
    {
        /// <summary>
        /// The reset screen as DeviceModuleControl drives it: shown, relabelled, closed, each call
        /// from a thread that is not the screen's.
        /// </summary>
        [Fact]
        public void ShowsLatestLabelAndCloses()
        {
            SplashScreenForm.AsyncShowScreen();
            SplashScreenForm.AsyncUpdateLabel("Resetting...");
            SplashScreenForm.AsyncUpdateLabel("Power cycling...");

            Assert.True(WaitFor(() => LabelOf(FindScreen()) == "Power cycling..."), "screen did not show the label");
            Form screen = FindScreen();
            Assert.True((bool)screen.Invoke(new Func<bool>(() => screen.Visible)));

            SplashScreenForm.AsyncCloseScreen();
            Assert.True(WaitFor(() => FindScreen() == null), "screen did not close");
        }

        private static Form FindScreen()
        {
            return Application.OpenForms.OfType<SplashScreenForm>().FirstOrDefault();
        }

        private static string LabelOf(Form screen)
        {
            // A form without a handle cannot be invoked on yet, so polling treats it as not
            // showing any label.
            if (screen == null || !screen.IsHandleCreated)
            {
                return null;
            }
            return (string)screen.Invoke(new Func<string>(() => screen.Controls.OfType<Label>().Single().Text));
        }

        private static bool WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                if (done())
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }
    }
}
