using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    /// Starts the data logger service, then waits for the L-Band card.
    /// </summary>
    public class EnsureDataLoggerServiceState : ServiceStartingState<EnsureDataLoggerServiceState>
    {
        public EnsureDataLoggerServiceState()
            : base("Ensuring Data Logger", DeviceType.DATALOGGER, WaitForLBandState.Instance, PrepareForRebootState.Instance) { }
    }
}
