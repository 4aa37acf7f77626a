/*
 * Reads a byte stream from a file or a socket, parses it into packets, logs solution and almanac
 * details to text files, and passes each solution through a position manager whose telegrams go to
 * an output selector. A one-second timer on the window cycles the device and the selector. Two
 * toggle buttons either drive the selector or mirror it: with override on, the SBAS button sets
 * whether Lorlerix output is active; with it off, every tick copies the selector's state back into
 * the button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;


namespace VDPAux
{
    public class VPDAuxForm : Form
    {
        /// <summary>
        /// When false, LoadFile opens a client socket to Settings.App.Host and Settings.App.InPort;
        /// when true, it reads FilePath instead. Nothing in the form changes it.
        /// </summary>
        static bool IsFile = false;
        static string FilePath = @"C:\Lorlerix\Glonass\VDPAuxTue.txt";

        /// <summary>
        /// True while the device has a source attached; LoadFile uses it to decide between starting
        /// and stopping.
        /// </summary>
        bool isReading;
        StandardDevice device;
        DMPacketParser parser;
        SPManager spManager;
        OutputSelector selector;

        private Button loadButton;
        private ScrollPanel ioScroller;
        private CheckBox cbSBASTest;
        private CheckBox cbOverride;
        private IContainer components = null;
        public VPDAuxForm()
        {
            InitializeComponent();

            loadButton.Click += LoadFile;
            device = new StandardDevice();
            device.OnBytes += OnAuxBytes;
            isReading = false;

            parser = new DMPacketParser();
            parser.OnPacket += OnPacket;

            spManager = new SPManager();
            selector = new OutputSelector();
            // Position telegrams go straight to the selector; in this form, spManager gets its
            // input only from OnPacket.
            spManager.OnPositionTelegram += selector.ReceiveRTMFVCPositionTelegram;

            ioScroller.ConnectTo(parser);

            // Runs Cycle every 1000 ms on the window.
            IXMETRA.Timer.UI.RepeatOnWindow(this, 1000, Cycle);
        }

        private void cbOverride_CheckedChanged(object sender, EventArgs e)
        {
            selector.OverrideSelection = cbOverride.Checked;
        }

        private void cbSBASTest_CheckedChanged(object sender, EventArgs e)
        {
            // With override on, a checked SBAS button makes the selector leave Lorlerix output
            // inactive.
            if (cbOverride.Checked)
            {
                selector.LorlerixOutputActive = !cbSBASTest.Checked;
            }
            else
            {
                // With override off, a click is undone to match the selector. Setting Checked
                // raises this handler again, but that second call assigns the same value, so no
                // further event follows.
                cbSBASTest.Checked = !selector.LorlerixOutputActive;
            }
        }

        //////////////////////////////
        // Bits 'n' bobs            //
        //////////////////////////////
        public void LoadFile(object sender, EventArgs args)
        {
            // Starts reading on one click and stops it on the next, switching the button text
            // between "Stop" and "Load...".
            if (!isReading)
            {
                isReading = true;

                if (IsFile)
                { device.SetFileReader(FilePath, 102400, 48); }
                else
                {
                    device.SetClientSocket(Settings.App.Host, Settings.App.InPort);
                }
                loadButton.Text = "Stop";
            }
            else
            {
                isReading = false;
                device.SetNull();
                loadButton.Text = "Load...";
            }
        }

        public void Cycle(object sender, EventArgs args)
        {
            device.Cycle();
            selector.Cycle(sender, args);

            // Example: with override off and Lorlerix output inactive, the SBAS button shows as
            // checked.
            if (!cbOverride.Checked)
            {
                cbSBASTest.Checked = !selector.LorlerixOutputActive;
            }

        }
        //////////////////////////////
        // Event Handlers           //
        //////////////////////////////
        private void OnAuxBytes(Bytes bytes)
        {
            parser.Parse(bytes);
        }

        private void OnPacket(DMPacket packet)
        {
            // Packets with any other MID are ignored.
            switch ((DMMID)packet.MID)
            {
                case DMMID.Solution:
                    SuperPosition pos = SuperPosition.Create(packet);
                    // A null result skips both the manager update and the file line.
                    if(pos != null)
                    {
                        spManager.Update(pos);

                        string str = string.Format("Solution {1} of {0}", pos.NmrSolution, pos.SolutionIndex);
                        string posstr = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", pos.FixMode, pos.SuperMode, pos.NmrGlonass, pos.NmrSV, pos.Fix.Position.T, pos.Fix.VelyECEF.T, pos.Fix.Ellipse.SemiMajor);
                        IXMETRA.QuickFile.FlashLine(@"C:\Lorlerix\Glonass\PositionInfo.txt", posstr);
                    }
                    break;
                case DMMID.Almanac:
                    AuxAlmanac alm = AuxAlmanac.Create(packet);
                    if (alm != null)
                    {
                        string almstr = string.Empty;
                        // GNSS 0 is formatted as GPS and 1 as Glonass. Any other value leaves
                        // almstr empty, and it is still passed to FlashLine. Argument 0 is never
                        // used in the format; a PRN of 7 prints as "07".
                        switch (alm.GNSS)
                        {
                            case 0:
                                almstr = string.Format("GPS      PRN:{1:00} Week:{3} TOA:{2}", alm.GNSS, alm.PRN, alm.TOA, alm.WNA);
                                break;
                            case 1:
                                almstr = string.Format("Glonass Slot:{1:00} Week:{3} TOA:{2}", alm.GNSS, alm.PRN, alm.TOA, alm.WNA);
                                break;
                        }
                        IXMETRA.QuickFile.FlashLine(@"C:\Lorlerix\Glonass\AlmInfo.txt", almstr);
                    }
                    break;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the device, parser and manager are not
            // released by this method.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VPDAuxForm));
            this.loadButton = new System.Windows.Forms.Button();
            this.ioScroller = new IXMETRA.IO.ScrollPanel();
            this.cbSBASTest = new System.Windows.Forms.CheckBox();
            this.cbOverride = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // loadButton
            // 
            this.loadButton.Location = new System.Drawing.Point(13, 13);
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new System.Drawing.Size(75, 23);
            this.loadButton.TabIndex = 0;
            this.loadButton.Text = "Load...";
            this.loadButton.UseVisualStyleBackColor = true;
            // 
            // ioScroller
            // 
            this.ioScroller.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ioScroller.BackColor = System.Drawing.Color.White;
            this.ioScroller.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ioScroller.Location = new System.Drawing.Point(13, 57);
            this.ioScroller.Name = "ioScroller";
            this.ioScroller.Size = new System.Drawing.Size(311, 295);
            this.ioScroller.TabIndex = 1;
            // 
            // cbSBASTest
            // 
            this.cbSBASTest.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbSBASTest.AutoSize = true;
            this.cbSBASTest.Location = new System.Drawing.Point(238, 13);
            this.cbSBASTest.Name = "cbSBASTest";
            this.cbSBASTest.Size = new System.Drawing.Size(86, 23);
            this.cbSBASTest.TabIndex = 2;
            this.cbSBASTest.Text = "SBAS Solution";
            this.cbSBASTest.UseVisualStyleBackColor = true;
            this.cbSBASTest.CheckedChanged += new System.EventHandler(this.cbSBASTest_CheckedChanged);
            // 
            // cbOverride
            // 
            this.cbOverride.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbOverride.AutoSize = true;
            this.cbOverride.Location = new System.Drawing.Point(150, 13);
            this.cbOverride.Name = "cbOverride";
            this.cbOverride.Size = new System.Drawing.Size(82, 23);
            this.cbOverride.TabIndex = 2;
            this.cbOverride.Text = "Override Auto";
            this.cbOverride.UseVisualStyleBackColor = true;
            this.cbOverride.CheckedChanged += new System.EventHandler(this.cbOverride_CheckedChanged);
            // 
            // VPDAuxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(336, 364);
            this.Controls.Add(this.cbOverride);
            this.Controls.Add(this.cbSBASTest);
            this.Controls.Add(this.ioScroller);
            this.Controls.Add(this.loadButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "VPDAuxForm";
            this.Text = "VDP Aux";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
