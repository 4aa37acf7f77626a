using System;

using Lorlerix.API;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.TTP;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    /// Stops and starts the Windows service behind the SERVICE port of the chosen device type, then
    /// goes to RunState.
    /// </summary>
    public class RestartServiceState : LD6State
    {
        #region Singleton Access
        private static RestartServiceState instance = new RestartServiceState();
        #endregion

        #region Constructor
        private RestartServiceState()
            : base("Service restarter", RunState.Instance)
        {
            // LD6 is the default, and OnExecute treats it as no service chosen. A caller must set
            // ServiceToRestart before entering this state.
            this.ServiceToRestart = DeviceType.LD6;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Selects which device's SERVICE port mapping gives the service name.
        /// </summary>
        public DeviceType ServiceToRestart { get; set; }
        #endregion

        #region Static Properties
        public static RestartServiceState Instance
        {
            get { return instance; }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Fails before any service work when the device type is still the default or when no
        /// SERVICE mapping is found. The stop and the start each wait up to 20 seconds. If the stop
        /// fails, no start is tried.
        /// </summary>
        protected override void OnExecute(Machine stateMachine)
        {
            if (ServiceToRestart == DeviceType.LD6)
            {
                ld6.StateFailed("No service declared");
                return;
            }

            string serviceName = null;

            // The service name comes from the first mapping whose port is SERVICE; other ports of the
            // same device are ignored.
            foreach (DevicePortMapping mapping in DevicePortMapping.PortMappings[ServiceToRestart])
            {
                if(mapping.DevicePort == DevicePort.SERVICE)
                {
                    serviceName = mapping.ServiceName;
                    break;
                }
            }

            if (serviceName == null)
            {
                ld6.StateFailed("Unrecognised service");
                return;
            }

            ServiceTask deviceService = new ServiceTask(serviceName, ".");

            if (!deviceService.EnsureStopped(TimeSpan.FromSeconds(20)))
            {
                stateMachine.StateFailed("Unable to stop " + serviceName);
                return;
            }

            ServiceTask service = new ServiceTask(serviceName, ".");

            if (!service.EnsureStarted(TimeSpan.FromSeconds(20)))
            {
                stateMachine.StateFailed("Unable to restart " + serviceName);
                return;
            }

            stateMachine.ChangeStateAsync(RunState.Instance);
        }

        #endregion
    }
}
