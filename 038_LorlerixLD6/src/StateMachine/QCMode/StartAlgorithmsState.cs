/*
 * Restarts the algorithms service on the local machine by stopping it and starting it again,
 * allowing 20 seconds for each step. It then requests a GNSS reset for the algorithms and moves to
 * SetLD6ModeState. A failure at any step fails the state and skips the steps after it.
 */
using System;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.QCMode
{
    public class StartAlgorithmsState : LD6State
    {
        private static StartAlgorithmsState instance = new StartAlgorithmsState();
        private StartAlgorithmsState()
            : base( "Starting Algorithms Service", QCModeErrorState.Instance ) { }

        public static StartAlgorithmsState Instance {
            get { return instance; }
        }

        protected override void OnExecute( Machine stateMachine ) {
            string service = null;
            // The first SERVICE mapping wins. With no such mapping the state fails.
            foreach( DevicePortMapping mapping in DevicePortMapping.PortMappings[ DeviceType.Algorithms ] ) {
                if( mapping.DevicePort == DevicePort.SERVICE ) {
                    service = mapping.ServiceName;
                    break;
                }
            }

            // A mapping with an empty service name still passes this check. Only the absence of
            // any SERVICE mapping leads here.
            if( service == null ) {
                ld6.StateFailed( "Unrecognised service" );
                return;
            }

            // The service is stopped first, so a service that is already running gets restarted
            // rather than left as it was.
            ServiceTask controller = new ServiceTask( service, "." ); // localmachine
            if( !controller.EnsureStopped( TimeSpan.FromSeconds( 20 ) ) ) {
                stateMachine.StateFailed( "Unable to stop " + service );
                return;
            }

            ServiceTask remote = new ServiceTask( service, "." ); // localmachine
            if( !remote.EnsureStarted( TimeSpan.FromSeconds( 20 ) ) ) {
                stateMachine.StateFailed( "Unable to restart " + service );
                return;
            }

            // The reset is requested only after the service is confirmed running again.
            ld6.AddinHost.RequestGNSSResetForAlgorithms();

            stateMachine.ChangeStateAsync( SetLD6ModeState.Instance );
        }
    }
}
