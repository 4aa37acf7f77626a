/*
 * A single state machine that holds the device's collaborators and sends their events to the
 * current state. The collaborators are the TTP router, the device manager, the USB drive detector,
 * the app launcher, the add-in host and the main page. Each enabling method stores one
 * collaborator and subscribes this class's handlers to its events. Execute adds the event-log,
 * state-change and device-manager subscriptions and then hands control to the base machine. Every
 * handler forwards an event only when the current state is an LD6State and no transition is under
 * way, so events that arrive mid-transition are dropped, not queued. Shutdown-style requests first
 * store their payload in ShutdownData, then pass the matching ShutdownAction to the current state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXMETRA.IO;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.HostViews;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.FactoryReset;
using Lorlerix.LD6.StateMachine.QCMode;
using Lorlerix.LD6.StateMachine.Upgrade;
using Lorlerix.LD6.StateMachine.TTPState;
using Lorlerix.Utils.Win32;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine
{
   public class LD6 : Machine
   {
      public const string tSuccess = "success";
      public const string tFailure = "failure";
      public const string tTimeout = "timeout";
      public const int ExpectedModuleCount = 6;
      /// <summary>
      /// Kind of launcher event passed to OnExternalAppEvent; there is one value for each
      /// AppLauncher event subscribed in EnableLauncherAccess.
      /// </summary>
      public enum ExternalAppInfo
      {
         Started,
         Exited,
         Killed
      }

      /// <summary>
      /// Add-in events passed to OnAddinEvent; this class raises only Found and Missing, from the
      /// two DeviceManager handlers.
      /// </summary>
      public enum AddinUpdate
      {
         Found,
         Missing,
         Commissioned
      }

      /// <summary>
      /// Host updates passed to OnHostUpdateEvent; this class raises Services when the RTCM message
      /// types change and UnitID when the unit ID changes.
      /// </summary>
      public enum HostUpdate
      {
         Services,
         UnitID,
         Checked,
         LBandInitialised
      }

      /// <summary>
      /// Requests passed to the current state's OnShutdownEvent. RunState turns PowerOff and
      /// Restart into direct OS exit calls and sends the other four into splash-screen state
      /// sequences.
      /// </summary>
      public enum ShutdownAction
      {
         Restart,
         PowerOff,
         SystemReset,
         SystemUpgrade,
         QCMode,
         LD6Mode
      }

      /// <summary>
      /// USB drive events passed to OnUSBDetectorEvent, one for each DriveDetector event subscribed
      /// in EnableUSBDetector.
      /// </summary>
      public enum USBInfo
      {
         DriveDetected,
         DriveQueryRemoval,
         DriveRemoved
      }

      public const string SystemEventCategory = "System";
      private const string userFilesLocation = @"c:\lorlerix\mmi\userfiles.txt";

      /// <summary>
      /// The static initializer builds this eagerly, so the private constructor runs once, before
      /// the first read of Instance.
      /// </summary>
      static private LD6 instance = new LD6();

      private LD6()
      {
         TTP = null;
         DeviceManager = null;
         USBDetector = null;
         Config = null;
         Launcher = null;
         // Commissioning counts as required while the marker file is absent; this is checked once,
         // at construction, and nothing in this class writes the value again.
         CommissioningRequired = !File.Exists(Settings.App.CommissioningMarker);
      }

      static public LD6 Instance
      {
         get
         {
            return instance;
         }
      }

      /// <summary>
      /// Moves the splash progress on, shows the formatted text and traces it; the format follows
      /// string.Format rules, so bad braces or too few parameters throw FormatException before
      /// anything is shown.
      /// </summary>
      public void UpdateStatus(string format, params object[] parameters)
      {
         SplashScreen.UpdateProgress();
         string message = string.Format(format, parameters);
         SplashScreen.UpdateStatusText(message);
         Trace.WriteLine(message);
      }

      public void ReportDetail(string message)
      {
         // Uses a default display time of ten seconds.
         ReportDetailTimed(message, TimeSpan.FromSeconds(10));
      }

      public void ReportDetailTimed(string message, TimeSpan duration)
      {
         // The message goes to the splash screen's error area for the given time and is also
         // written to the trace.
         SplashScreen.UpdateErrorText(message, duration);
         Trace.WriteLine(message);
      }

      public bool CommissioningRequired { get; private set; }

      /// <summary>
      /// ConfigAccessState calls getModuleState on this, so it must be set before that state runs.
      /// </summary>
      public IConfigurationSnapshot Config { get; set; }

      public DeviceManager DeviceManager { get; private set; }

      public void EnableLauncherAccess(AppLauncher launcher)
      {
         // Handlers are added on each call, so enabling the same launcher twice delivers every
         // event twice.
         Launcher = launcher;
         launcher.ApplicationStarted += new AppLauncher.ApplicationHandler(launcher_ApplicationStarted);
         launcher.ApplicationExited += new AppLauncher.ApplicationHandler(launcher_ApplicationExited);
         launcher.ApplicationKilled += new AppLauncher.ApplicationHandler(launcher_ApplicationKilled);
      }

      public DateTime PowerOnTime { get; set; }
      public AppLauncher Launcher { get; private set; }

      internal void EnableRouterAccess(TTP router)
      {
         TTP = router;
         router.InfoArrived += new TTP.InfoArrivedHandler(TTPInfoArrived);

         // When the "Head." mapping list is empty, head is null and no gyro bridge is built.
         var head = DataPortMapping.PortMappings["Head."].FirstOrDefault();
         if (head != null)
         {
	        gyroConnector = new API.Tools.Connector();
	        gyroConnector.OwnDevices = true;
	        gyroConnector.SetEnds(new ServerSocketDevice(head.TcpPort, true), new ServerSocketDevice(head.TcpPort2, true));
	        // The connector does its work when the shared IXMETRA timer calls its cycle handler on
	        // each cycle.
	        IXMETRA.Timer.Current.AddCycle(gyroConnector.CycleHandler);
         }
      }

      /// <summary>
      /// Kept in a field so the connector stays referenced after EnableRouterAccess returns.
      /// </summary>
      private API.Tools.Connector gyroConnector;

      public TTP TTP { get; private set; }

      internal void EnableUSBDetector(DriveDetector detector)
      {
         USBDetector = detector;
         detector.DeviceArrived += new DriveDetectorEventHandler(detector_DeviceArrived);
         detector.DeviceRemoved += new DriveDetectorEventHandler(detector_DeviceRemoved);
         detector.QueryRemove += new DriveDetectorEventHandler(detector_QueryRemove);
      }

      public DriveDetector USBDetector { get; private set; }

      internal void EnableHostAccess(HostObject host)
      {
         AddinHost = host;
         host.RTCMMessageTypesChanged += new EventHandler(host_RTCMMessageTypesChanged);
         host.UnitIDChanged += new EventHandler(host_UnitIDChanged);
         host.ApplicationRequested += new HostObject.ApplicationRequestHandler(host_ApplicationRequested);
      }

      public HostObject AddinHost { get; private set; }

      internal void EnableMainPageAccess(MainPage page)
      {
         MainAppPage = page;
      }
      public MainPage MainAppPage { get; private set; }

      internal void UpgradeLD6Software(Manifest manifest)
      {
         Shutdown(manifest, ShutdownAction.SystemUpgrade);
      }

      internal void StartFactoryReset()
      {
         // Paths are fixed; the factory config on c: is used to rebuild d:\Lorlerix, with a backup
         // written to d:\reset.backup.
         ResetConfiguration rc = new ResetConfiguration(@"c:\Lorlerix\factory.config", @"d:\Lorlerix", @"d:\reset.backup");
         // The user-modifiable file list is optional; without it, the reset is passed on with no
         // list attached.
         if (File.Exists(Settings.App.UserModifiableFiles))
         {
            // Each line is trimmed, and blank lines stay in the list as empty strings.
            var files = from f in File.ReadAllLines(Settings.App.UserModifiableFiles)
                        select f.Trim();
            rc.UserModifiableFiles = files;
         }
         Shutdown(rc, ShutdownAction.SystemReset);
      }

      internal void PowerOffLD6()
      {
         Shutdown(null, ShutdownAction.PowerOff);
      }

      internal void RestartLD6()
      {
         Shutdown(null, ShutdownAction.Restart);
      }

      internal void StartQCMode()
      {
         Shutdown(null, ShutdownAction.QCMode);
      }

      internal void ExitQCMode()
      {
         Shutdown(null, ShutdownAction.LD6Mode);
      }

      /// <summary>
      /// Payload of the latest shutdown request: a Manifest for an upgrade, a ResetConfiguration
      /// for a factory reset, and null for the other actions.
      /// </summary>
      public object ShutdownData { get; private set; }

      public override void Execute(State startState)
      {
         // The power-on time is stamped and every subscription is added before control passes to
         // base.Execute.
         PowerOnTime = DateTime.Now;
         EventLogger.TheEventLog.NewEvent += new EventReportHandler(logger_NewEvent);
         StateChanging += new StateChangeHandler(LD6_StateChanging);
         // DeviceManager is bound only here, so it stays null until Execute runs.
         DeviceManager = DeviceManager.Instance;
         DeviceManager.AddinFound += new DeviceManager.AddinHandler(DevMan_AddinFound);
         DeviceManager.AddinMissing += new DeviceManager.AddinHandler(DevMan_AddinMissing);
         base.Execute(startState);
      }

      public override void StateFailed(string message)
      {
         // Puts the current state's name in front of the message for the splash error text, then
         // defers to the base failure handling.
         ReportDetail(CurrentState.Name + ": " + message);
         base.StateFailed(message);
      }

      /// <summary>
      /// On every state change the splash screen moves on and shows the incoming state's name in
      /// green.
      /// </summary>
      private void LD6_StateChanging(State from, State to)
      {
         SplashScreen.UpdateProgress();
         SplashScreen.UpdateStatusTextWithStatus(to.Name, TypeOfMessage.Green);
      }

      private void TTPInfoArrived(ITTPInfo info)
      {
         // Every forwarding handler below follows this pattern: events are ignored when the
         // current state is not an LD6State or a transition is in progress.
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnTTPEvent(info);
         }
      }

      private void DevMan_AddinFound(DeviceManager devman, string deviceType)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnAddinEvent(AddinUpdate.Found, deviceType);
         }
      }

      private void DevMan_AddinMissing(DeviceManager devman, string deviceType)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnAddinEvent(AddinUpdate.Missing, deviceType);
         }
      }

      private void detector_DeviceArrived(object sender, DriveDetectorEventArgs e)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnUSBDetectorEvent(USBInfo.DriveDetected, e);
         }
      }

      private void detector_QueryRemove(object sender, DriveDetectorEventArgs e)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnUSBDetectorEvent(USBInfo.DriveQueryRemoval, e);
         }
      }

      private void detector_DeviceRemoved(object sender, DriveDetectorEventArgs e)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnUSBDetectorEvent(USBInfo.DriveRemoved, e);
         }
      }

      private void launcher_ApplicationStarted(AppLauncher launcher, string appID)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnExternalAppEvent(ExternalAppInfo.Started, appID);
         }
      }

      private void launcher_ApplicationExited(AppLauncher launcher, string appID)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnExternalAppEvent(ExternalAppInfo.Exited, appID);
         }
      }

      private void launcher_ApplicationKilled(AppLauncher launcher, string appID)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnExternalAppEvent(ExternalAppInfo.Killed, appID);
         }
      }

      /// <summary>
      /// Only Info reports from the "OOB" source are forwarded, as out-of-band alerts; anything the
      /// state's handler throws is logged as a SystemError instead of going back into the event
      /// logger.
      /// </summary>
      private void logger_NewEvent(IEventReport report)
      {
         // Declared outside the try so the catch can name the state in its log entry; it is still
         // null if the failure came before the cast.
         LD6State ld6State = null;
         try
         {
            if (report.Type != EventType.Info)
            {
               return;
            }
            if (report.Source != "OOB")
            {
               return;
            }
            ld6State = CurrentState as LD6State;
            if (ld6State != null && !InTransition)
            {
               ld6State.OnOutOfBandAlert(report);
            }
         }
         catch (Exception e)
         {
            // Called handler will have generated its own log entry for the exception
            // We do this here to report on any other exceptions that weren't caught in the handlers
            Log(ld6State, "Caught exception handling OOB alert: " + e.ToString(), EventType.SystemError);
         }
      }

      private void host_RTCMMessageTypesChanged(object sender, EventArgs args)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnHostUpdateEvent(HostUpdate.Services);
         }
      }

      private void host_UnitIDChanged(object sender, EventArgs args)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnHostUpdateEvent(HostUpdate.UnitID);
         }
      }

      public void host_ApplicationRequested(Device.HostViews.HostObject host, string appID)
      {
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnHostApplicationRequest(appID);
         }
      }

      /// <summary>
      /// ShutdownData is stored before the state check so OnShutdownEvent can read it; it is stored
      /// even when the request is not forwarded.
      /// </summary>
      private void Shutdown(object data, ShutdownAction action)
      {
         ShutdownData = data;
         LD6State ld6State = CurrentState as LD6State;
         if (ld6State != null && !InTransition)
         {
            ld6State.OnShutdownEvent(action);
         }
      }
   }
}
