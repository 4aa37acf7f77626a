/*
 * Windows Forms shell for the L-Band configuration UI. It wraps an already-built LBR1, opens a
 * single demodulator edit page bound to that LBR1's L-Band controller, and exposes its demodulator
 * to other code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;

namespace Lorlerix.Demod
{
    public class MainWindow : Lorlerix.Work.MainWindow
    {

        /// <summary>
        /// Holds the L-Band Access page.
        /// </summary>
        private Lorlerix.Work.Page demodEditPage;

        private LBR1 lbr;

        /// <summary>
        /// The 102 passed to the base matches LBR1.ThreadID.
        /// </summary>
        public MainWindow(LBR1 _lbr):base(102)
        {
            lbr = _lbr;
            demodEditPage = new Lorlerix.Work.Demod.Page(ThreadID, null, lbr.LBandController, this, TheNavBar, null, true);
            
            // The edit page is created first, then the page registry is initialised and its font
            // updated, and only after that is the page shown.
            Lorlerix.Work.Page.Registry.Init();
            Lorlerix.Work.Page.Registry.UpdateFont();

            ChangePageTo(demodEditPage);
        }
        public void Cycle(object sender, EventArgs args)
        {
        }

        protected override void Init()
        {
            this.Text = "Lorlerix L-Band Configuration";
        }

        protected override void InitPages()
        {
        }

        protected override void InitComponents()
        {
        }

        protected override void OnTick()
        {
        }

        protected override Size GetInitialSize()
        {
            return new Size(900, 750);
        }

        public IDemodulatorConfig Demodulator { get { return lbr.Demodulator; } }
    }
}
