/*
 * Runs the firmware upgrade step. OnExecute logs whether the current and the expected firmware
 * version files exist. When both exist, it subscribes to FirmwareMgr's Message, InfoMessage and
 * Finished events and starts PerformUpdate; otherwise it moves straight on to
 * UpdateConfigurationFilesState. Progress then arrives through the event handlers, and
 * HandleFinished unsubscribes, records this state's output, deletes the current-versions file and
 * advances. CanSkipState tests the same condition as the skip branch.
 */
using System;
using System.IO;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure.Firmware;

namespace Lorlerix.LD6.StateMachine
{
    public class PerformFirmwareUpgradeState : LD6State
    {
        private static PerformFirmwareUpgradeState instance = new PerformFirmwareUpgradeState();
        /// <summary>
        /// State entered next, both on the skip path and after the update finishes.
        /// </summary>
        private static LD6State nextState = UpdateConfigurationFilesState.Instance;

        private PerformFirmwareUpgradeState()
            : base("Upgrading firmware", nextState)
        {
            // The warning, error and limit thresholds rise in that order.
            this.Thresholds.Warning = 3600;
            this.Thresholds.Error = 5400;
            this.Thresholds.Limit = 7200;
        }

        public static PerformFirmwareUpgradeState Instance
        {
            get { return instance; }
        }

        public bool CanSkipState()
        {
            // Returns true when either version file is missing, which is the case where OnExecute
            // advances without updating.
            return !File.Exists(FirmwareMgr.CurrentFirmwareVersionsFile) || !File.Exists(FirmwareMgr.ExpectedFirmwareVersionsFile);
        }

        protected override void OnExecute(Machine stateMachine)
        {
            // Add this output for troubleshooting the reason this State could be skipped for a specific unit.
            if (File.Exists(FirmwareMgr.CurrentFirmwareVersionsFile))
            {
                EventReport report = new EventReport("PerformFirmwareUpgradeState", EventType.InformationUpdate, FirmwareMgr.CurrentFirmwareVersionsFile + " Exists");
                EventLogger.TheEventLog.Add(report);
            }
            else
            {
                EventReport report = new EventReport("PerformFirmwareUpgradeState", EventType.InformationUpdate, FirmwareMgr.CurrentFirmwareVersionsFile + " Does Not Exist");
                EventLogger.TheEventLog.Add(report);
            }

            if (File.Exists(FirmwareMgr.ExpectedFirmwareVersionsFile))
            {
                EventReport report = new EventReport("PerformFirmwareUpgradeState", EventType.InformationUpdate, FirmwareMgr.ExpectedFirmwareVersionsFile + " Exists");
                EventLogger.TheEventLog.Add(report);
            }
            else
            {
                EventReport report = new EventReport("PerformFirmwareUpgradeState", EventType.InformationUpdate, FirmwareMgr.ExpectedFirmwareVersionsFile + " Does Not Exist");
                EventLogger.TheEventLog.Add(report);
            }

            // Both files must exist; if only one is present, no update is started.
            if (File.Exists(FirmwareMgr.CurrentFirmwareVersionsFile) && File.Exists(FirmwareMgr.ExpectedFirmwareVersionsFile))
            {
                // Handlers are attached before PerformUpdate is called so that messages raised
                // during the call reach them; the state change is left to HandleFinished.
                FirmwareMgr.Instance.Message += HandleMessage;
                FirmwareMgr.Instance.InfoMessage += HandleInfoMessage;
                FirmwareMgr.Instance.Finished += HandleFinished;

                FirmwareMgr.Instance.PerformUpdate();
            }
            else
            {
                // Skip path: no handlers are attached, so HandleFinished never runs here.
                ld6.ChangeStateAsync(nextState);
            }
        }

        private void HandleMessage(string msg)
        {
            // A message starting with "." only advances the splash progress, for example "." →
            // UpdateProgress; any other text updates the status and is logged.
            if (!msg.StartsWith("."))
            {
                ld6.UpdateStatus(msg);

                var report = new EventReport("FirmwareUpgrade", EventType.InformationUpdate, msg);
                EventLogger.TheEventLog.Add(report);
            }
            else
            {
                SplashScreen.UpdateProgress();
            }
        }

        private void HandleInfoMessage(string msg)
        {
            var report = new EventReport("FirmwareUpgrade", EventType.InformationUpdate, msg);
            EventLogger.TheEventLog.Add(report);
        }

        private void HandleFinished()
        {
            // Handlers are removed first because FirmwareMgr is a shared instance; without this, a
            // later run would add them a second time and each event would be handled twice.
            FirmwareMgr.Instance.Message -= HandleMessage;
            FirmwareMgr.Instance.InfoMessage -= HandleInfoMessage;
            FirmwareMgr.Instance.Finished -= HandleFinished;

            try
            {
                ld6.StateOutput.Add(this, null);

                // Delete the file that specifies the current firmware versions
                if (File.Exists(FirmwareMgr.CurrentFirmwareVersionsFile))
                {
                    // With this file gone, the next OnExecute finds it missing and takes the skip
                    // path.
                    File.Delete(FirmwareMgr.CurrentFirmwareVersionsFile);
                }
            }
            catch (Exception exc)
            {
                // A failure while recording output or deleting the file is only logged; the
                // transition below still happens.
                EventReport report = new EventReport("PerformFirmwareUpgradeState", EventType.InformationUpdate, "Exception: " + exc.Message);
                EventLogger.TheEventLog.Add(report);
            }

            ld6.ChangeStateAsync(nextState);
        }
    }
}
