/*
 * A start-up state that waits for device firmware details and then decides whether a firmware
 * upgrade is needed. It polls once a second, for at most ten timeouts. When an upgrade is needed,
 * it reboots into the upgrade path. If the upgrade was already tried once, it reports the failure
 * and moves on instead. Whatever the result, the current-versions file is deleted before it
 * leaves. changeState picks either the commissioning state or the algorithms INI state.
 */
using System;
using System.IO;
using System.ServiceProcess;

using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.LD6.StateMachine.Upgrade;
using Lorlerix.LD6.StateMachine.FactoryReset;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.Infrastructure.Firmware;
using Lorlerix.LD6.StateMachine.AlgoState;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;

namespace Lorlerix.LD6.StateMachine.DevmanState
{
    public class CheckFirmwareVersions :LD6State
    {
        #region Singleton Access
        private static CheckFirmwareVersions instance = new CheckFirmwareVersions();
        #endregion

        /// <summary>
        /// Counts the one-second timeouts and limits the wait for firmware details. It is
        /// incremented before it is tested in TimedOut.
        /// </summary>
        private int timeOutCount;

        #region Constructor.
        /// <summary>
        /// All three thresholds are set to zero for this state.
        /// </summary>
        private CheckFirmwareVersions()
            : base("Check Firmware Versions", EnsureAlgorithmsINIState.Instance)
        {
            timeOutCount = 0;
            Thresholds.Warning = 0;
            Thresholds.Error = 0;
            Thresholds.Limit = 0;
        }
        #endregion

        #region Singleton Access.
        public static CheckFirmwareVersions Instance
        {
            get { return instance; }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// If the current-versions file already exists, it is deleted and the state moves on at
        /// once. Otherwise the first one-second poll starts. A failure while deleting is logged,
        /// and no timeout is set.
        /// </summary>
        protected override void OnExecute(Lorlerix.API.Tools.StateMachine.Machine stateMachine)
        {
            try
            {
                if (File.Exists(FirmwareMgr.CurrentFirmwareVersionsFile))
                {
                    File.Delete(FirmwareMgr.CurrentFirmwareVersionsFile);

                    changeState();
                }
                else
                {
                    SetTimeout(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception e)
            {
                EventReport report = new EventReport("CheckFirmwareVersions: OnExecute", EventType.Error, "Exception: " + e.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// For example, the first timeout makes the count 1, which is below 10, so it waits another
        /// second. The tenth timeout gives up, deletes the current file and reports that details
        /// were missing. When all details have arrived but no upgrade is required, or either
        /// versions file is missing, only the current file is cleared before changeState.
        /// </summary>
        protected override void TimedOut(object sender, EventArgs args)
        {
            timeOutCount++;

            if (ld6.DeviceManager.AllFirmwareDetailsReceived)
            {
                               
                // An upgrade prompt needs both the current and expected versions files and also
                // the manager's UpgradeRequired result.
                if (File.Exists(FirmwareMgr.CurrentFirmwareVersionsFile) && File.Exists(FirmwareMgr.ExpectedFirmwareVersionsFile) && FirmwareMgr.Instance.UpgradeRequired)
                {
                    // If we've already had one attempt at an upgrade, then don't prompt again.

                    if (ld6.StateOutput.ContainsKey(PerformFirmwareUpgradeState.Instance))
                    {
                        DialogPage error = DialogPage.ConfirmWindow("Firmware Upgrade", "One or more cards failed to upgrade. Contact Lorlerix support.");
                        error.Topmost = true;
                        error.ShowDialog();

                        clearCurrentDetails("Perform Upgrade Fail Detected");

                        changeState();
                        return;
                    }
                    else
                    {

                        // The user must confirm before the reboot. The return skips changeState,
                        // because the reboot state takes over.
                        DialogPage error = DialogPage.ConfirmWindow("Firmware Upgrade", "One or more cards requires an upgrade. Do not change the installed cards until this is complete.");
                        error.Topmost = true;
                        error.ShowDialog();

                        // Reset our shutdown pointer in case it changed.
                        RebootLD6State.Instance.NextState = UpgradeErrorState.Instance;
                        ld6.ChangeStateAsync(RebootLD6State.Instance);
                        return;
                    }
                }
                else
                {
                    clearCurrentDetails("TimedOut 1");
                }
            }
            else
            {
                if(timeOutCount < 10)
                {
                    // Try again until all firmware details are received.

                    SetTimeout(TimeSpan.FromSeconds(1));
                    return;
                }
                
                clearCurrentDetails("TimedOut 2");

                ld6.ReportDetail("Firmware details not received in time for all cards");
            }

            changeState();

        }

       /// <summary>
       /// Deletes the current-versions file if it exists. A failure is logged under the given name,
       /// and the caller goes on.
       /// </summary>
       private void clearCurrentDetails(string logName)
        {
            try
            {
                if (File.Exists(FirmwareMgr.CurrentFirmwareVersionsFile))
                {
                    File.Delete(FirmwareMgr.CurrentFirmwareVersionsFile);
                }
            }
            catch (Exception e)
            {
                EventReport report = new EventReport("CheckFirmwareVersions: " + logName, EventType.Error, "Exception: " + e.Message);
                EventLogger.TheEventLog.Add(report);
            }

        }
        /// <summary>
        /// Commissioning takes priority. The algorithms INI state is chosen only when commissioning
        /// is not required.
        /// </summary>
        private void changeState()
        {
            LD6State nextState = null;

            if (ld6.CommissioningRequired)
            {
                nextState = CommissionAddinsState.Instance;
            }
            else
            {
                nextState = EnsureAlgorithmsINIState.Instance;
            }

            ld6.ChangeStateAsync(nextState);
        }
        #endregion
    }
}
