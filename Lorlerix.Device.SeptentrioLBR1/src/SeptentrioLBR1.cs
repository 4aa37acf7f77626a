using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// The L-band controller of a Septentrio LBR1 demodulator. It takes its driver from the
    /// industry (see Factory), connects it to the settings' control host and port and feeds what
    /// the driver decodes into the controller.
    /// </summary>
    public class SeptentrioLBR1 : StdLBandController
    {
        private LBR1Driver lbr1;

        public SeptentrioLBR1(int threadID, ILBandSettings settings, ILoggingSettings loggingSettings, int id)
            : base(threadID, settings, loggingSettings as IFileSettings, id)
        {
        }

        /// <summary>
        /// The driver once created and connected, else null.
        /// </summary>
        public LBR1Driver Driver
        {
            get { return lbr1; }
        }

        public override void Cycle()
        {
            LBR1Driver created = driver as LBR1Driver;
            if (created != null && created != lbr1)
            {
                lbr1 = created;
                lbr1.MessageDecoded += OnLBandMessage;
                lbr1.Open(settings);
            }
            base.Cycle();
        }

        /// <summary>
        /// A current beam reported before the beam table is taken up once the table has it.
        /// </summary>
        public override void OnBeamTable(ILBandBeamTable table)
        {
            base.OnBeamTable(table);
            if (CurrentBeam == null && CurrentChannel != null)
                OnCurrentBeam(CurrentChannel);
        }

        /// <summary>
        /// A message described as "Access code" carries a subscription code typed by the user:
        /// it goes to the receiver, which checks it.
        /// </summary>
        public override void SendMessage(IMessage message)
        {
            if (lbr1 != null && message != null && message.Description == AccessCodeMessage && message.Content != null)
                lbr1.SendAccessCode(message.Content.DirectString().Trim());
            base.SendMessage(message);
        }

        public const string AccessCodeMessage = "Access code";
    }
}
