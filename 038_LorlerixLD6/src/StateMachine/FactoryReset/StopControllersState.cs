/*
 * Stops the controller service for each TTP module's device type during factory reset, handling
 * one module per UI timer cycle, and then moves to the data-logger stopping state. OnLD6Prepare
 * fills remoteControllers from the port mappings. OnExecute resets the iterator and schedules
 * ProcessNext, and each ProcessNext handles one module and reschedules itself. A single service
 * that cannot be stopped ends the whole run through FactoryResetErrorState.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lorlerix.API;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
	public class StopControllersState : LD6State
	{
        private static StopControllersState instance = new StopControllersState();
        private ModuleIterator iterator;
        private Dictionary<DeviceType, string> remoteControllers = new Dictionary<DeviceType, string>();
        private StopControllersState()
			: base( "Stopping controller services", FactoryResetErrorState.Instance )
		{
            thresholds = new Thresholds( 10, 20, 30 );
		}

        public static StopControllersState Instance { get { return instance; } }

        /// <summary>
        /// Builds the device-to-service map. Only SERVICE mappings with a non-empty service name
        /// count, and the last such mapping for a device wins.
        /// </summary>
        protected override void OnLD6Prepare() {
            base.OnLD6Prepare();
            // Map entries are only added or overwritten and never removed, so a device mapped in
            // an earlier prepare keeps its service name.
            ModuleIterator outerIterator = new ModuleIterator( TTP.TheModules );
            while( outerIterator.CurrentModule != null ) {
                            DeviceType deviceType = outerIterator.CurrentModule.DeviceType;
                            foreach( DevicePortMapping mapping in DevicePortMapping.PortMappings[ deviceType ] ) {
                                            if( mapping.DevicePort == DevicePort.SERVICE && !String.IsNullOrEmpty( mapping.ServiceName ) ) {
                                                remoteControllers[ deviceType ] = mapping.ServiceName;
                                            }
                                        }
                            outerIterator.Increment();
                        }
        }

        protected override void OnExecute( Machine stateMachine ) {
            iterator = new ModuleIterator( TTP.TheModules );
            IXMETRA.Timer.UI.FireNextCycle( ProcessNext );
        }

        private void ProcessNext( object sender, EventArgs args ) {
            DeviceType deviceType;
            if( iterator.CurrentModule != null ) {
                            deviceType = iterator.CurrentModule.DeviceType;
                            if( remoteControllers.ContainsKey( deviceType ) ) {
                                string serviceName = remoteControllers[ deviceType ];
                                ld6.UpdateStatus( Name + ": " + deviceType );

                                ServiceTask remote = new ServiceTask( serviceName );
								// A graceful stop gets 10 seconds. The service is killed only if
								// that does not report success, and then the kill result decides
								// the outcome.
								bool stopped = remote.EnsureStopped( TimeSpan.FromSeconds( 10 ) );
								if( !stopped )
									stopped = remote.KillService();
								
								if( !stopped )
								{
									ld6.UpdateStatus( Name + ": " + iterator.CurrentModule.DeviceType + " - error" );
									ld6.ReportDetail( Name + ": failed to stop " + deviceType );
									Thread.Sleep( 500 );
									// The message is stored on the shared error state before
									// StateFailed receives it. Returning without rescheduling
									// stops the walk at this module, so later modules are not
									// stopped.
									FactoryResetErrorState.Instance.Error = "Failed to stop " + deviceType + " controller";
									ld6.StateFailed( FactoryResetErrorState.Instance.Error );
									return;
								}
                            }
                            iterator.Increment();
                            // The next module is handled on the next cycle. Once the iterator is
                            // exhausted, the completion code below runs instead.
                            IXMETRA.Timer.UI.FireNextCycle( ProcessNext );
                            return;
                        }
            ld6.UpdateStatus( Name + ": complete" );
            ld6.ChangeState( ServiceStoppingState<StopDataLoggerState>.Instance );
        }
	}
}
