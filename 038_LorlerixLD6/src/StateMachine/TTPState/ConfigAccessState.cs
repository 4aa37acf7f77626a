/*
 * Sets each TTP module's config-access flag to the value in the configuration snapshot, one module
 * at a time, then moves to the backlight state. A query goes out first, and its first ConfigAccess
 * reply switches the reply handler to update mode and loads the module-state table. Each module
 * with a row, except the router, is sent its stored flag and advances once a reply for it reports
 * the matching state. A mismatch sends the same setting again, and a timeout skips the module.
 */
using System;
using static IXMETRA.Timer;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.TTPState
{
   public class ConfigAccessState : LD6State
   {
      /// <summary>
      /// Reply mode: ProcessQuery until the first ConfigAccess reply, ProcessUpdate after it; it is
      /// reset to ProcessQuery each time the state executes.
      /// </summary>
      private delegate void ResponseHandler(ConfigAccess access);

      // we want a singleton for this class
      static private ConfigAccessState instance = new ConfigAccessState();

      // we need to keep track of how we want to handle responses
      private ResponseHandler accessHandler;

      // we need to track a set of module to configure
      private DataSetConfiguration.ModuleStateDataTable config;

      // we need to track which module is currently being processed
      private ModuleIterator iterator;

      // this is specific to the first config-access-on command to deal with the module waking up
      private bool firstTime = true;

      // prevent anyone else from instantiating this class
      private ConfigAccessState()
         : base("Resetting Access Configuration", BacklightState.Instance)
      {
        thresholds = null;
      }

      static public ConfigAccessState Instance
      {
         get
         {
            return instance;
         }
      }

      protected override void OnExecute(Machine stateMachine)
      {
         accessHandler = new ResponseHandler(ProcessQuery);
         ld6.UpdateStatus("Querying " + Name);
         iterator = new ModuleIterator(Lorlerix.Device.TTP.TTP.TheModules);
         // With no modules there is no query: ProcessNext falls straight through to completion
         // without reading config.
         if (iterator.CurrentModule != null)
         {
            ld6.TTP.GetConfigAccess();
         }
         else
         {
            ProcessNext(this, EventArgs.Empty);
         }
      }

      public override void OnTTPEvent(ITTPInfo info)
      {
         Prompt ttpPrompt = info as Prompt;
         if (ttpPrompt == null)
         {
            return;
         }
         // Only the first entry of the prompt's info list is looked at.
         if (ttpPrompt.LastInfo.Count == 0)
         {
            return;
         }

         ConfigAccess access = ttpPrompt.LastInfo[0] as ConfigAccess;
         if (access == null)
         {
            return;
         }

         accessHandler(access);
      }

      protected override void TimedOut(object sender, EventArgs args)
      {
         // A module that never confirms in time is reported and skipped, and the next module is
         // sent its setting.
         String msg = "Failed to restore config access for module " + iterator.CurrentModule.DeviceType.ToString();
         ld6.ReportDetail(msg);
         ld6.Log(this, msg, EventType.Info);
         MoveNext();
         ProcessNext(this, EventArgs.Empty);
      }

      private void ProcessQuery(ConfigAccess access)
      {
         accessHandler = new ResponseHandler(ProcessUpdate);
         // The snapshot is read once per run, on the first reply, whatever that reply holds.
         config = ld6.Config.getModuleState();
         IXMETRA.Timer.UI.FireNextCycle(ProcessNext);
      }

      private void ProcessUpdate(ConfigAccess access)
      {
         DeviceType device = iterator.CurrentModule.DeviceType;
         if (access.DeviceType != device.ToString())
         {
            return;
         }
         // "open" maps to true, and any other text counts as closed.
         var currentState = access.Access == "open";

         var stateFromConfig = config.FindByModule((int)device).ConfigAccess;
         // A matching reply advances; a mismatch keeps the same module, so ProcessNext sends its
         // setting again.
         if (currentState == stateFromConfig)
         {
            MoveNext();
         }
         IXMETRA.Timer.UI.FireASAP(ProcessNext);
      }

      private void ProcessNext(object sender, EventArgs args)
      {
         if (iterator.CurrentModule != null)
         {
            while (iterator.CurrentModule != null)
            {
               DeviceType device = iterator.CurrentModule.DeviceType;
               ld6.UpdateStatus(Name + ": " + device.ToString());

               DataSetConfiguration.ModuleStateRow row = config.FindByModule((int)device);
               // Some modules may not be configured at all
               if (row == null || device == DeviceType.Router)
               {
                  MoveNext();
                  continue;
               }
               bool state = row.ConfigAccess;
               ld6.TTP.SetConfigAccess(device, state);
               // The 40-second timeout is set only on the first send to a module; resends for that
               // module do not call SetTimeout again.
               if (firstTime)
               {
                  firstTime = false;
                  SetTimeout(TimeSpan.FromSeconds(40));
               }
               break;
            }
         }

         if (iterator.CurrentModule == null)
         {
            ld6.UpdateStatus(Name + ": " + "complete");
            ld6.ChangeState(BacklightState.Instance);
         }
      }

      private void MoveNext()
      {
         iterator.Increment();
         // Clears the way for the next module's first send to set its own timeout.
         firstTime = true;
      }
   }
}
