using System;

using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine
{
	/// <summary>
	/// Base state that starts one Windows service, then moves to onSuccess; one shared instance
	/// exists per RealType, built on first use of the type.
	/// </summary>
	public class ServiceStartingState<RealType> : LD6State
		where RealType : new()
	{
		private static RealType instance = new RealType();
		protected string serviceMachine = ".";
		protected string[] commandLineArguments;
		protected string serviceName;
		protected LD6State onSuccess;

		protected ServiceStartingState(string stateName, DeviceType device, LD6State onSuccess, LD6State onFailure)
			: base(stateName, onFailure)
		{
			// Fallback name when the device has no SERVICE mapping; it is then used as the
			// service name, so the start attempt fails with this text in the message.
			String result = device.ToString() + ": 'No service defined'";
			// The first SERVICE mapping wins; any later SERVICE entries for the same device are
			// ignored.
			foreach (DevicePortMapping map in DevicePortMapping.PortMappings[device])
				if (map.DevicePort == DevicePort.SERVICE)
				{
					result = map.ServiceName;
					break;
				}
			this.serviceName = result;
			this.onSuccess = onSuccess;
			// "." is the local machine; derived states may change it after this constructor runs.
			this.ServiceMachine = ".";
		}

		protected ServiceStartingState(string stateName, string serviceName, LD6State onSuccess, LD6State onFailure)
			: base(stateName, onFailure)
		{
			this.serviceName = serviceName;
			this.onSuccess = onSuccess;
			this.ServiceMachine = ".";
		}

		public static RealType Instance
		{
			get { return instance; }
		}

		protected string ServiceMachine
		{
			get { return this.serviceMachine; }
			set { this.serviceMachine = value; }
		}

		protected string[] CommandLineArguments
		{
			get { return this.commandLineArguments; }
			set { this.commandLineArguments = value; }
		}

		protected override void OnExecute(Lorlerix.API.Tools.StateMachine.Machine stateMachine)
		{
			ServiceTask service = new ServiceTask(this.serviceName, this.ServiceMachine);
			service.CommandLineArguments = this.CommandLineArguments;
			// This blocks the state machine for up to 20 seconds while waiting for the service to
			// start.
			if (!service.EnsureStarted(TimeSpan.FromSeconds(20)))
			{
				stateMachine.StateFailed("Unable to start " + this.serviceName + " service");
				return;
			}
			// Reached only when the service is running; on failure the machine's failure path
			// takes over.
			ld6.ChangeStateAsync(this.onSuccess);
		}
	}
}
