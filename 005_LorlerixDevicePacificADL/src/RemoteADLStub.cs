/*
 * Server-side counterpart that exposes a correction-device config, a UHF data-link config and a
 * commissioner through three stubs. The interface properties pass straight through to the matching
 * stub. One TelegramDevice is shared by all three stubs: setting it updates each of them. Cycle
 * advances the stubs in a fixed order and can be called directly or through its (object,
 * EventArgs) form.
 */
namespace Lorlerix.Device.PacificADL
{
    using System;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.API.Tools;
    using IXMETRA.IO;

    /// <summary>
    /// I implement an RemoteADL link as the server side of a ServerSide / ClientSide relationship.
    /// </summary>
    public class RemoteADLStub
    {
        #region Constructor
        public RemoteADLStub()
        {
            this.correctionDeviceStub = new CorrectionDeviceStub();
            this.uhfLinkStub = new UHFDataLinkStub();
            this.commissionerStub = new CommissionerStub();
        }
        #endregion

        #region API implementation
        public ICorrectionDeviceConfig CorrectionDevice
        {
            // Reads and writes go straight to the stub, so the stub holds the only reference.
            get { return this.correctionDeviceStub.CorrectionDevice; }
            set { this.correctionDeviceStub.CorrectionDevice = value; }
        }

        public IUHFDataLinkConfig UHFDataLink
        {
            get { return this.uhfLinkStub.UHFDataLink; }
            set { this.uhfLinkStub.UHFDataLink = value; }
        }

        public ICommissioner Commissioner
        {
            get { return this.commissionerStub.Commissioner; }
            set { this.commissionerStub.Commissioner = value; }
        }
        #endregion

        #region Trans-API functionality
        public TelegramDevice TelegramDevice
        {
            get
            {
                return this.correctionDeviceStub.TelegramDevice;
            }

            set
            {
                // The correction-device stub's telegram device is the reference copy. A different
                // value is passed on to all three stubs.
                if (this.correctionDeviceStub.TelegramDevice == value)
                {
                    return;
                }

                this.correctionDeviceStub.TelegramDevice = value;
                this.uhfLinkStub.TelegramDevice = value;
                this.commissionerStub.TelegramDevice = value;
            }
        }

        /// <summary>
        /// Matches an (object, EventArgs) handler shape and ignores both arguments.
        /// </summary>
        public void Cycle(object sender, EventArgs args)
        {
            this.Cycle();
        }

        public void Cycle()
        {
            // Order per cycle: correction device, then data link, then commissioner.
            this.correctionDeviceStub.Cycle();
            this.uhfLinkStub.Cycle();
            this.commissionerStub.Cycle();
        }
        #endregion

        private CorrectionDeviceStub correctionDeviceStub;
        private UHFDataLinkStub uhfLinkStub;
        private CommissionerStub commissionerStub;
    }
}
