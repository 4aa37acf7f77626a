/*
 * Drives the demodulator windows end to end against a StandIn started on the control port of a
 * Ports instance, all inside one OnUIThread callback. The test opens DemodForm, moves through the
 * Demodulator, access and information pages, opens StationsDialog from a channel button, and
 * starts and stops the monitor while counting request lines in the StandIn's Log. Every wait goes
 * through PumpUntil so window messages keep being handled between checks, and Find and Count are
 * the helpers the checks share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Demod;
using Xunit;
using static LBR1.Tests.Loopback;

namespace LBR1.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Searches depth first: each child is tested before its own children and before its next
        /// sibling, so the first match in that order wins. It returns null when nothing under
        /// parent matches, and the text must equal Text exactly, spaces included.
        /// </summary>
        static T Find<T>(Control parent, string text) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T && c.Text == text) return (T)c;
                T inner = Find<T>(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>
        /// Escapes the text so characters such as ':' or '.' match literally; the result is the
        /// number of non-overlapping occurrences.
        /// </summary>
        static int Count(string log, string text)
        {
            return Regex.Matches(log, Regex.Escape(text)).Count;
        }

        [Fact]
        public void ChannelTableFillsDemodulatorOpensThePagesStationsDialogListsTheStationsAndStartStopRunTheMonitor()
        {
            Ports ports = new Ports();
            // Disposed when the using block ends, after the UI callback has returned; its Log is
            // what the test reads to see which requests the windows sent.
            using (StandIn lbr1 = new StandIn(ports.Control, "--replies lbr1.replies --play status.sbf --interval 300 --loop"))
            {
                OnUIThread(() =>
                {
                    DemodForm form = new DemodForm();
                    form.Show();
                    // Channel buttons are the form's buttons whose Tag holds an int; the lambda is
                    // run again at each poll, so buttons added later are seen.
                    Func<List<Button>> channelButtons = () => form.Controls.OfType<Button>().Where(b => b.Tag is int).ToList();
                    Assert.True(PumpUntil(() => channelButtons().Count == 3 && channelButtons().All(b => b.Visible)), "channel table");

                    Button demod = form.Controls.OfType<Button>().Single(b => b.Text == "Demodulator");
                    demod.PerformClick();
                    Lorlerix.Demod.MainWindow pages = null;
                    Assert.True(PumpUntil(() => (pages = Application.OpenForms.OfType<Lorlerix.Demod.MainWindow>().FirstOrDefault()) != null && pages.Visible), "page window");
                    Lorlerix.Work.Page demodPage = pages.CurrentPage;
                    Assert.IsType<Lorlerix.Work.Demod.Page>(demodPage);
                    IDemodulatorConfig demodulator = pages.Demodulator;

                    // the access page (its menu button is not shown) sends a new code to the
                    // demodulator, which checks it
                    ((Lorlerix.Work.Demod.Page)demodPage).OnAccessSelect(null, EventArgs.Empty);
                    Assert.IsType<Lorlerix.Work.Demod.AccessPage>(pages.CurrentPage);
                    // the receiver's subscription fills the unit code, access code and verification
                    Assert.True(PumpUntil(() => Find<Label>(pages.CurrentPage, "6F21") != null && Find<Label>(pages.CurrentPage, "3A9C") != null
                        && Find<Label>(pages.CurrentPage, "Enabled") != null), "access information shown");
                    pages.CurrentPage.Controls.OfType<TextBox>().Single().Text = "1A2B";
                    Button send = Find<Button>(pages.CurrentPage, "Send");
                    // CanSelect also needs the button and its parents to be visible and enabled,
                    // so this waits until Send can really be used, not only until Enabled is set.
                    Assert.True(PumpUntil(() => send.Enabled && send.CanSelect), "send enabled");
                    send.PerformClick();
                    Assert.True(PumpUntil(() => lbr1.Log.Contains("received lbr:setLorlerixAccessCode, 1A2B")), "access code sent");
                    pages.ChangePageTo(demodPage);

                    // after the access page and back, the Demodulator breadcrumb leads from the
                    // information page to the Demodulator page, not to the access page
                    ((Lorlerix.Work.Demod.Page)demodPage).OnInfoSelect(null, EventArgs.Empty);
                    // The four leading spaces are part of the breadcrumb's Text; Find compares
                    // exactly, so without them no button is found and OnClick gets null.
                    Button crumb = Find<Button>(demodPage.TheNavBar, "    Demodulator");
                    demodPage.TheNavBar.OnClick(crumb, EventArgs.Empty);
                    Assert.Same(demodPage, pages.CurrentPage);

                    Find<Button>(demodPage, "Station").PerformClick();
                    Assert.True(PumpUntil(() => demodulator.ActiveChannel != null && demodulator.ActiveChannel.AllStations.Count == 3), "stations");

                    // Indexes the channel buttons by the active channel index, which relies on the
                    // buttons being listed in channel order.
                    channelButtons()[demodulator.ActiveChannelIndex].PerformClick();
                    StationsDialog dialog = null;
                    Assert.True(PumpUntil(() => (dialog = Application.OpenForms.OfType<StationsDialog>().FirstOrDefault()) != null), "stations dialog");
                    Assert.Equal("Stations on 2", dialog.Text);
                    Assert.Equal(new[] { "Aberdeen", "Stavanger", "Den Helder" }, dialog.Stations.Select(s => s.Name).ToArray());
                    Assert.Equal(new[] { 101, 102, 205 }, dialog.Stations.Select(s => s.StationID).ToArray());

                    // Counting from the current total ignores earlier requests; two new ones after
                    // Start show the monitor asks repeatedly rather than once.
                    int before = Count(lbr1.Log, "received lbr:exeSBFOnce");
                    form.Controls.OfType<Button>().Single(b => b.Text == "Start").PerformClick();
                    Assert.True(PumpUntil(() => Count(lbr1.Log, "received lbr:exeSBFOnce") >= before + 2), "monitor requests status");
                    form.Controls.OfType<Button>().Single(b => b.Text == "Stop").PerformClick();
                    // The condition never holds, so the call only pumps for the given span,
                    // letting a request sent just before Stop reach the log before the baseline is
                    // taken; the 2500 pause after it must then add none.
                    PumpUntil(() => false, 500);
                    int stopped = Count(lbr1.Log, "received lbr:exeSBFOnce");
                    PumpUntil(() => false, 2500);
                    Assert.Equal(stopped, Count(lbr1.Log, "received lbr:exeSBFOnce"));

                    // page buttons, once disposed, are no longer held by the UI timer
                    List<WeakReference> buttons = DisposedPageButtons(20);
                    // Collect, wait for finalizers, collect again: objects kept only until their
                    // finalizer ran are reclaimed by the second pass, so any button still alive is
                    // held by something else.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    Assert.Equal(0, buttons.Count(b => b.IsAlive));

                    dialog.Close();
                    pages.Close();
                    form.Close();
                });
            }
        }

        /// <summary>
        /// NoInlining keeps the buttons' local references in this frame; inlined into the test, the
        /// JIT could keep them reachable there and the weak references would stay alive regardless.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static List<WeakReference> DisposedPageButtons(int count)
        {
            List<WeakReference> buttons = new List<WeakReference>();
            for (int i = 0; i < count; i++)
            {
                Lorlerix.Work.PageButton button = new Lorlerix.Work.PageButton();
                button.Dispose();
                buttons.Add(new WeakReference(button));
            }
            return buttons;
        }
    }
}
