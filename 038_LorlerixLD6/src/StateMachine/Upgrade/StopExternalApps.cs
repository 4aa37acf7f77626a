/*
 * Prepares for an upgrade install. It clears the Dravonix running flag, leaves QC mode if it is
 * active, closes every app the launcher lists, and then moves to ExecuteInstallerState. If there
 * is no launcher, the state fails through UpgradeErrorState before any app is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.QCMode;


namespace Lorlerix.LD6.StateMachine.Upgrade
{
	public class StopExternalApps : LD6State
	{
        private static StopExternalApps instance = new StopExternalApps();
        private StopExternalApps()
            : base( "Stopping external apps", UpgradeErrorState.Instance )
        {
        }

        public static StopExternalApps Instance { get { return instance; } }

        protected override void OnExecute( Machine stateMachine )
        {
            Settings.App.DravonixRunning = false;
            // QC mode is left before the launcher check, so the change takes effect even when the
            // state then fails.
            if( Settings.App.Mode == LD6Mode.QC )
            {
                exitQCMode();
            }

            AppLauncher launcher = ld6.Launcher;
            if( launcher == null )
            {
                // The error text is set on the shared error state before StateFailed receives it.
                UpgradeErrorState.Instance.Error = "Unable to determine external apps to stop";
                ld6.StateFailed( UpgradeErrorState.Instance.Error );
                return;
            }

            // Stop all 'dependent' applications
            if( launcher != null )
            {
                // The loop walks a copied list rather than launcher.AllApps itself.
                List<string> apps = new List<string>( launcher.AllApps );
                foreach( string app in apps )
                {
                    ld6.ReportDetail( "Closing application: " + app );
                    launcher.CloseApp( app );
                }
            }

            ld6.UpdateStatus( Name + ": complete" );
            ld6.ChangeState( ExecuteInstallerState.Instance );
        }

        private void exitQCMode()
        {
            Settings.App.Mode = LD6Mode.Standard;
            ld6.ReportDetail( "Exiting QC Mode" );
            // The mode is switched before the ports are deactivated, so a port failure still
            // leaves the mode as Standard.
            UpdatePortConfig();
        }

        protected void UpdatePortConfig()
        {
            try
            {
                Trace.WriteLine( "StopExternalApps.UpdatePortConfig()" );

                QCSerialMapping portManager = new QCSerialMapping();
                portManager.DeactivateQCPorts();
            }
            catch( Exception ex )
            {
                // Port config failures are only logged. The upgrade continues with the mode
                // already set to Dravonix.
                ld6.Log( this, "Caught unknown exception updating port config: " + ex.Message, EventType.Failure );
            }
        }
	}
}
