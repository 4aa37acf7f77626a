/*
 * Leaves QC mode. It selects standard mode for the later mode-setting state, deactivates the QC
 * serial ports, and closes the VerifyQC and FileManager applications through the launcher. It then
 * moves straight to the algorithm-start state. If the launcher is missing, the QC error text is
 * set and the state fails.
 */
using System;
using System.Diagnostics;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.QCMode;

namespace Lorlerix.LD6.StateMachine.QCMode
{
   public class ExitQCAppState : LD6State
   {
      // we want a singleton for this class
      static private ExitQCAppState instance = new ExitQCAppState();

      // prevent anyone else from instantiating this class
      private ExitQCAppState() : base("Stopping QC App", QCModeErrorState.Instance)
      {
         // Set only once, when the singleton is built; the missing-launcher path below replaces
         // it, and nothing here puts the default text back.
         QCModeErrorState.Instance.Error = "Error stopping Verify QC";
         thresholds = new API.Thresholds(10, 20, 30);
      }

      static public ExitQCAppState Instance
      {
         get
         {
            return instance;
         }
      }

      protected override void OnExecute(Machine stateMachine)
      {
         // Set before anything can fail, so SetLD6ModeState sees Standard even on the error path.
         SetLD6ModeState.Instance.NewMode = LD6Mode.Standard;

         ld6.ReportDetail("Exiting QC Mode");
         // Port errors are logged inside UpdatePortConfig and never stop the exit.
         UpdatePortConfig();

         AppLauncher launcher = ld6.Launcher;
         if (launcher == null)
         {
            QCModeErrorState.Instance.Error = "Unable to determine external apps to stop";
            ld6.StateFailed(QCModeErrorState.Instance.Error);
            return;
         }

         if (launcher != null)
         {
            String appID = @"VerifyQC";
            ld6.ReportDetail("Closing application: " + appID);
            try
            {
               launcher.CloseApp(appID);
               launcher.CloseApp(@"FileManager");
            }
            catch (ArgumentException)
            {
            }
         }

         ld6.UpdateStatus(Name + ": complete");
         ld6.ChangeState(StartAlgorithmsState.Instance);
      }

      /// <summary>
      /// Any exception from deactivating the QC ports is caught and logged as a SystemError with
      /// only its message.
      /// </summary>
      protected void UpdatePortConfig()
      {
        try
         {
            Trace.WriteLine("ExitQCAppState.UpdatePortConfig()");
            QCSerialMapping configQCSerialMapping = new QCSerialMapping();
            configQCSerialMapping.DeactivateQCPorts();         
         }
         catch (Exception e)
         {
            ld6.Log(this, "Caught unknown exception updating port config: " + e.Message,  EventType.SystemError);
         }
      }
   }
}
