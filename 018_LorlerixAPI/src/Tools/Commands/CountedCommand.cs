using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// Completes once the wrapped command has been sent the given number of times, or earlier if
    /// the wrapped command completes.
    /// </summary>
    public class CountedCommand : CommandWrapper
    {
        private readonly int count;
        private int sent;

        public CountedCommand(IDeviceCommand command, int count)
            : base(command)
        {
            this.count = count;
        }

        public override void Send(DeviceCommandSender receiver)
        {
            sent++;
            base.Send(receiver);
        }

        public override bool CompletionCriteriaMet
        {
            get { return sent >= count || base.CompletionCriteriaMet; }
        }
    }
}
