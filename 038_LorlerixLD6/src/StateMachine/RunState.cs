/*
 * The steady running state reacts to outside events, mostly by setting up a follow-up state,
 * pointing its NextState back here and switching to it asynchronously. USB drive arrivals go
 * through USB processing, and apps marked for auto-restart are relaunched when they exit. Host app
 * requests launch the app; Dravonix is launched inside a splash-screen round trip. ServiceInactive
 * out-of-band alerts restart the named service. Power-off and restart requests exit Windows
 * directly, and the other shutdown actions enter a splash-screen round trip whose first state
 * depends on the action.
 */
using System;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.FactoryReset;
using Lorlerix.LD6.StateMachine.QCMode;
using Lorlerix.LD6.StateMachine.Upgrade;
using Lorlerix.Utils.Win32;

namespace Lorlerix.LD6.StateMachine
{
   public class RunState : LD6State
   {
      // we want a singleton for this class
      static private RunState instance = new RunState();

      // prevent anyone else from instantiating this class
      private RunState()
         : base("Running State", Instance)
      {
        thresholds = null;
      }

      static public RunState Instance
      {
         get
         {
            return instance;
         }
      }

      protected override void OnExecute(Machine stateMachine)
      {
         OnHostUpdateEvent(LD6.HostUpdate.UnitID);
      }

      public override void OnUSBDetectorEvent(LD6.USBInfo info, DriveDetectorEventArgs detectorInfo)
      {
         // Only drive arrivals are handled here; query-removal and removal events are ignored
         // while running.
         if (info != LD6.USBInfo.DriveDetected)
         {
            return;
         }

         // we handle all stock and allowed logging functions in one place
         ProcessUSBState.Instance.AddPendingEvent(info, detectorInfo);
         // Sends ProcessUSBState back here once the queued event is handled.
         ProcessUSBState.Instance.NextState = this;
         ld6.ChangeStateAsync(ProcessUSBState.Instance);
      }

      public override void OnExternalAppEvent(LD6.ExternalAppInfo info, string appID)
      {
         ld6.Log(this,
                 "External application " + appID + " now in state: " + info,
                 EventType.Info);

         // we want to know when we need to wake/sleep periodically
         if (appID.ToLower() == "dravonix")
         {
            Settings.App.DravonixRunning = info == LD6.ExternalAppInfo.Started;
         }

         // Only a normal exit triggers a restart, and a Killed app stays down;
         // ExternalApps.App(appID) is looked up only for exits.
         if (info == LD6.ExternalAppInfo.Exited && ExternalApps.App(appID).AutoRestart)
         {
            ld6.Log(this, "Restarting " + appID + "...", EventType.Info);
            StartLorlerixAppsState.Instance.NextState = this;
            ld6.ChangeStateAsync(StartLorlerixAppsState.Instance);
         }
      }

      public override void OnHostUpdateEvent(LD6.HostUpdate update)
      {
      }

      public override void OnHostApplicationRequest(string appID)
      {
         StartExternalAppState.Instance.AppToLaunch = appID;
         // Dravonix runs behind the splash-screen round trip; other apps launch directly and come
         // back to RunState.
         if (appID.ToLower() == "dravonix")
         {
            StartExternalAppState.Instance.NextState = StopSplashScreenState.Instance;
            StartSplashScreenRoundTrip(StartExternalAppState.Instance);
         }
         else
         {
            StartExternalAppState.Instance.NextState = this;
            ld6.ChangeStateAsync(StartExternalAppState.Instance);
         }
      }

      public override void OnShutdownEvent(LD6.ShutdownAction action)
      {
         switch (action)
         {
            case LD6.ShutdownAction.PowerOff:
               ld6.Log(this, "Powering off LD6", EventType.Debug);
               // The exit flags are passed straight to the OS shutdown call; the other
               // actions go through state sequences instead.
               ExitPC.DoExitWin((int)ExitPC.ExitOption.EWX_SHUTDOWN | (int)ExitPC.ExitOption.EWX_FORCEIFHUNG);
               break;
            case LD6.ShutdownAction.Restart:
               ld6.Log(this, "Restarting LD6", EventType.Debug);
               ExitPC.DoExitWin((int)ExitPC.ExitOption.EWX_REBOOT | (int)ExitPC.ExitOption.EWX_FORCEIFHUNG);
               break;
            case LD6.ShutdownAction.SystemReset:
            case LD6.ShutdownAction.SystemUpgrade:
            case LD6.ShutdownAction.QCMode:
            case LD6.ShutdownAction.LD6Mode:

               // Alerts are stopped before any of these longer state sequences begins.
               ld6.MainAppPage.AlertsManager.Stop();
               State firstVisited = null;
               if (action == LD6.ShutdownAction.SystemReset)
               {
                  firstVisited = VerifyResetInputState.Instance;
               }
               else if (action == LD6.ShutdownAction.SystemUpgrade)
               {
                  firstVisited = UnpackUpgradeState.Instance;
               }
               else if (action == LD6.ShutdownAction.QCMode)
               {
                  // QC entry begins with the generic service-stopping state, specialised for the
                  // QC StopAlgorithmsState.
                  firstVisited = ServiceStoppingState<QCMode.StopAlgorithmsState>.Instance;
               }
               else // LD6.ShutdownAction.LD6Mode
               {
                  firstVisited = ExitQCAppState.Instance;
               }

               StartSplashScreenRoundTrip((LD6State)firstVisited);
               break;
         }
      }

      public override void OnOutOfBandAlert(IEventReport oobAlert)
      {
         // deviceType starts as PE, and StringTo.Enumeration updates it by reference from the
         // alert's Param before the restart state is entered.
         if (oobAlert.Desc == "ServiceInactive")
         {
            var deviceType = DeviceType.PE;
            StringTo.Enumeration(oobAlert.Param, ref deviceType);
            RestartServiceState.Instance.ServiceToRestart = deviceType;
            ld6.ChangeStateAsync(RestartServiceState.Instance);
         }      
      }

      #region private Machinery

      /// <summary>
      /// Points the splash start state at firstVisited and the splash stop state back here. For
      /// Dravonix the chain is StartSplashScreenState, then StartExternalAppState, then
      /// StopSplashScreenState, then RunState.
      /// </summary>
      private void StartSplashScreenRoundTrip(LD6State firstVisited)
      {
         StartSplashScreenState.Instance.NextState = firstVisited;
         StopSplashScreenState.Instance.NextState = this;
         ld6.ChangeStateAsync(StartSplashScreenState.Instance);
      }

      #endregion
   }
}
