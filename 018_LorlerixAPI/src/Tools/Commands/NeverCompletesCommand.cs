using System;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// A command that never completes or expires, so its queue keeps re-sending it until the
    /// queue is flushed or stopped.
    /// </summary>
    public class NeverCompletesCommand : StdDeviceCommand
    {
        public NeverCompletesCommand(string command)
            : base(command)
        {
            ExpiryAge = TimeSpan.Zero;
        }
    }
}
