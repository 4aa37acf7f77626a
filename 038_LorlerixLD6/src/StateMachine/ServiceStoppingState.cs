/*
 * Generic base for states that stop one service and then change to a success state. A service is
 * identified either directly by name or through the device's SERVICE port mapping. On execute it
 * waits up to 20 seconds for the service to stop, tries to kill it if that fails, and reports
 * failure to the machine if the service still is not stopped.
 */
using System;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine
{
    // Represents a state that stops a service and then moves on to
    // the success state, or fails if the service cannot be stopped.
    public class ServiceStoppingState<RealType> : LD6State where RealType : new()
    {
        /// <summary>
        /// Each closed type such as ServiceStoppingState&lt;StopEventLoggerState&gt; has its own
        /// static field, so Instance returns one shared object per RealType.
        /// </summary>
        private static RealType instance = new RealType();

        protected string serviceName;

        protected string serviceMachine = ".";

        protected string[] commandLineArguments;

        protected LD6State onSuccess;

        protected ServiceStoppingState(string stateName, DeviceType device, LD6State onSuccess, LD6State onFailure)
            : base(stateName, onFailure)
        {
            // Falls back to a placeholder name when the device has no SERVICE port mapping, so
            // a missing service shows up by device name.
            string serviceName = device.ToString() + ": 'No service defined'";

            // The first SERVICE mapping found wins; without one the placeholder name built above
            // is kept.
            foreach (DevicePortMapping mapping in DevicePortMapping.PortMappings[device])
            {
                if (mapping.DevicePort == DevicePort.SERVICE)
                {
                    serviceName = mapping.ServiceName;
                    break;
                }
            }

            this.serviceName = serviceName;

            this.onSuccess = onSuccess;
            ServiceMachine = ".";
        }

        protected ServiceStoppingState(string stateName, string serviceName, LD6State onSuccess, LD6State onFailure)
            : base(stateName, onFailure)
        {
            this.serviceName = serviceName;

            this.onSuccess = onSuccess;
            ServiceMachine = ".";
        }

        public static RealType Instance
        {
            get { return instance; }
        }

        protected string ServiceMachine
        {
            get { return serviceMachine; }
            set { serviceMachine = value; }
        }

        protected string[] CommandLineArguments
        {
            get { return commandLineArguments; }
            set { commandLineArguments = value; }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            ServiceTask serviceTask = new ServiceTask(serviceName, ServiceMachine);
            serviceTask.CommandLineArguments = CommandLineArguments;
            // The || short-circuits, so KillService runs only when EnsureStopped does not succeed
            // within 20 seconds.
            bool serviceStopped = serviceTask.EnsureStopped(TimeSpan.FromSeconds(20)) || serviceTask.KillService();
            if (!serviceStopped)
            {
                stateMachine.StateFailed("Unable to stop service");
                return;
            }

            // onSuccess is read at execution time, so a subclass that reassigns it in its prepare
            // step changes where this state goes.
            ld6.ChangeStateAsync(onSuccess);
        }
    }
}
