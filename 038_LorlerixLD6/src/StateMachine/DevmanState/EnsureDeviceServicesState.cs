/*
 * Starts the controller service for each TTP module's device type, handling one module per UI
 * timer cycle, and then moves to InitialiseAddinsState. OnLD6Prepare fills remoteControllers from
 * the port mappings. OnExecute resets the iterator and schedules the first ProcessNext, and each
 * ProcessNext handles the current module and reschedules itself until the iterator runs out.
 * Prepare must run before execute, because with an empty map every module is skipped. A start that
 * throws is reported and skipped, and the state does not fail.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.DevmanState
{
    public class EnsureDeviceServicesState : LD6State
    {
        /// <summary>
        /// The singleton is built only once, so the threshold scaling in the constructor uses
        /// TTP.TheModules.Count as it stands when the class is first used.
        /// </summary>
        private static EnsureDeviceServicesState instance = new EnsureDeviceServicesState();
        private ModuleIterator iterator;
        private Dictionary<DeviceType, string> remoteControllers = new Dictionary<DeviceType, string>();
        private EnsureDeviceServicesState()
            : base( "Ensuring Device Services", InitialiseAddinsState.Instance ) {
            // Adjust thresholds by number of devices to support initialisation progress
            int addInCount = TTP.TheModules.Count;
            // Each threshold is multiplied by the module count. With 4 modules a Warning of 10
            // becomes 40. With no modules, all three thresholds become 0.
            thresholds.Update( thresholds.Warning * addInCount, thresholds.Error * addInCount, thresholds.Limit * addInCount );
        }

        public static EnsureDeviceServicesState Instance { get { return instance; } }

        /// <summary>
        /// Builds the device-to-service map. Only SERVICE mappings with a non-empty service name
        /// count, and the last such mapping for a device wins. Entries are never removed, so they
        /// persist across prepares.
        /// </summary>
        protected override void OnLD6Prepare() {
            base.OnLD6Prepare();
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
            // A fresh iterator on each execution means a re-entered state starts again from the
            // first module.
            iterator = new ModuleIterator( TTP.TheModules );
            // Deferring to the next cycle, here and after each module, starts one service per
            // cycle instead of working through the whole list in one call.
            IXMETRA.Timer.UI.FireNextCycle( ProcessNext );
        }

        private void ProcessNext( object sender, EventArgs args ) {
            DeviceType deviceType;
            if( iterator.CurrentModule != null ) {
                                deviceType = iterator.CurrentModule.DeviceType;
                                if( remoteControllers.ContainsKey( deviceType ) ) {
                                    string serviceName = remoteControllers[ deviceType ];
                                    ld6.UpdateStatus( Name + ": " + deviceType );
                                    try {
                                                    ServiceTask remote = new ServiceTask(serviceName);
                                                    // EnsureStarted waits up to 20 seconds. Only
                                                    // InvalidOperationException is caught, so any other
                                                    // exception leaves this handler without rescheduling
                                                    // it.
                                                    remote.EnsureStarted(TimeSpan.FromSeconds(20));
                                                } catch( InvalidOperationException exc ) {
                                                    ld6.UpdateStatus( Name + ": " + iterator.CurrentModule.DeviceType + " - failed" );
                                                    ld6.Log( this, exc.Message, Lorlerix.API.Logging.EventType.Failure );
                                                    ld6.ReportDetail( Name + ": failed to start " + deviceType );
                                                    // After a failure the code pauses half a second and
                                                    // then falls through to the next module.
                                                    System.Threading.Thread.Sleep( 500 );
                                                }
                                }
                                iterator.Increment();
                                IXMETRA.Timer.UI.FireNextCycle( ProcessNext );
                                return;
                            }
            ld6.UpdateStatus( Name + ": complete" );
            ld6.ChangeState( InitialiseAddinsState.Instance );
        }


        private bool GetRemotingService( DeviceType deviceType, out string serviceName ) {
            serviceName = null;
            return false;
        }
    }
}
