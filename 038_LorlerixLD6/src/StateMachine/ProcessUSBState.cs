/*
 * Holds LD6 while a USB drive is handled: a detected drive opens a USBWindow, and closing that
 * window moves the machine to NextState. An event can arrive directly through OnUSBDetectorEvent,
 * or it can be queued with AddPendingEvent before the state is entered and replayed by OnExecute.
 * A host update check or a shutdown request diverts to other states and sets them up to return
 * here.
 */
using System;
using System.Windows;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.Upgrade;
using Lorlerix.Utils;
using Lorlerix.Utils.Win32;

namespace Lorlerix.LD6.StateMachine
{
    public class ProcessUSBState : LD6State
    {
        private static ProcessUSBState instance = new ProcessUSBState();
        private DriveDetectorEventArgs pendingDetectorInfo;
        private USBWindow usbWindow;
        private LD6.USBInfo pendingInfo = LD6.USBInfo.DriveQueryRemoval;

        private ProcessUSBState()
            : base( "USB Interaction State", RunState.Instance ) { thresholds = null; }

        public static ProcessUSBState Instance {
            get { return instance; }
        }

        /// <summary>
        /// NextState reads and writes the base class's onFailure field, so the state reached after
        /// the window closes is whatever that field holds.
        /// </summary>
        public State NextState {
            get { return onFailure; }
            set { onFailure = value; }
        }

        /// <summary>
        /// Only one pending event is kept, so a second call before OnExecute replaces the first.
        /// </summary>
        public void AddPendingEvent( LD6.USBInfo info, DriveDetectorEventArgs detectorInfo ) {
            pendingInfo = info;
            pendingDetectorInfo = detectorInfo;
        }

        protected override void OnExecute( Machine stateMachine ) {
            if( pendingDetectorInfo != null ) {
                OnUSBDetectorEvent( pendingInfo, pendingDetectorInfo );
                // The event is cleared after replay so that re-entering the state does not add the
                // same drive again.
                pendingDetectorInfo = null;
            }
        }

        public override void OnUSBDetectorEvent( LD6.USBInfo info, DriveDetectorEventArgs detectorInfo ) {
            switch( info ) {
                case LD6.USBInfo.DriveDetected:
                    // Later detections reuse the open window and only add their drive. All other
                    // USBInfo values are ignored.
                    if( usbWindow == null ) {
                        usbWindow = new USBWindow( ld6.USBDetector, ld6.AddinHost.Version, ld6.AddinHost.UnitID );
                        usbWindow.Closed += usbWindow_Closed;
                        usbWindow.Show();
                    }

                    usbWindow.AddDrive( detectorInfo.Drive );
                    break;
            }
        }

        public override void OnHostUpdateEvent( LD6.HostUpdate update ) {
            if( update == LD6.HostUpdate.Checked ) {
                StartLorlerixAppsState.Instance.NextState = this;
                ld6.ChangeStateAsync( StartLorlerixAppsState.Instance );
            }
        }

        public override void OnShutdownEvent( LD6.ShutdownAction action ) {
            switch( action ) {
                case LD6.ShutdownAction.Restart:
                    ld6.Log( this, "Restarting LD6" );
                    // The two exit flags are ORed into one value, asking for a reboot that also
                    // forces hung applications to close.
                    ExitPC.DoExitWin( (int) ExitPC.ExitOption.EWX_REBOOT | (int) ExitPC.ExitOption.EWX_FORCEIFHUNG );
                    break;

                case LD6.ShutdownAction.SystemUpgrade:
                    ld6.MainAppPage.AlertsManager.Stop();
                    StartSplashScreenState.Instance.NextState = UnpackUpgradeState.Instance;
                    StopSplashScreenState.Instance.NextState = this;
                    ld6.ChangeStateAsync( StartSplashScreenState.Instance );
                    break;
            }
        }

        private void usbWindow_Closed( Object sender, EventArgs args ) {
            usbWindow.Closed -= usbWindow_Closed;
            // Clearing the reference lets the next detection open a new window.
            usbWindow = null;

            ld6.ChangeStateAsync( NextState );
        }
    }
}
