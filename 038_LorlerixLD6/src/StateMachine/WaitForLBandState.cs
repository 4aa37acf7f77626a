/*
 * A start-up step that holds off while an LBand card is present and the add-in host has no unit ID
 * yet. It goes on to StartLorlerixAppsState when the unit ID is already set, when no LBand module
 * exists, when the host reports LBand initialised, or after a 10-second timeout.
 */
using System;
using Lorlerix.API;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine
{
    public class WaitForLBandState : LD6State
    {
        #region Singleton Access
        private static WaitForLBandState instance = new WaitForLBandState();
        #endregion

        #region Members
        /// <summary>
        /// This is the same next state for every exit, whether the wait succeeded or timed out.
        /// </summary>
        private State nextState = StartLorlerixAppsState.Instance;
        #endregion

        #region Constructor.
        private WaitForLBandState()
            : base("Wait For LBand Initialisation", StartUSBWatcherState.Instance) 
        {
        }
        #endregion

        #region Singleton Access.
        public static WaitForLBandState Instance
        {
            get { return WaitForLBandState.instance; }
        }
        #endregion

        #region Overrides
        protected override void OnExecute(Lorlerix.API.Tools.StateMachine.Machine stateMachine)
        {
            // Stops at the first LBand module it finds. Any modules after it are not checked.
            ModuleIterator modules = new ModuleIterator(TTP.TheModules);

            while (modules.CurrentModule != null)
            {
                DeviceType type = modules.CurrentModule.DeviceType;

                if (type == DeviceType.LBAND)                 // We only need to know about the LBand card.
                {
                    // A unit ID that is already set is taken to mean the card has finished
                    // initialising, so there is no wait.
                    if (!string.IsNullOrEmpty(ld6.AddinHost.UnitID))
                    {
                        ld6.ChangeStateAsync(this.nextState);
                        return;
                    }

                    SetTimeout(TimeSpan.FromSeconds(10));
                    return;
                }

                modules.Increment();
            }

            ld6.ChangeStateAsync(this.nextState);
        }

        /// <summary>
        /// Host updates other than LBandInitialised only refresh the status text, and the pending
        /// timeout keeps running.
        /// </summary>
        public override void OnHostUpdateEvent(LD6.HostUpdate update)
        {
            if (update == LD6.HostUpdate.LBandInitialised)
            {
                ld6.ChangeStateAsync(this.nextState);
                return;
            }

            ld6.UpdateStatus("Waiting for LBand Initialisation");
        }

        /// <summary>
        /// A timeout is reported as a detail, but start-up still goes on instead of failing.
        /// </summary>
        protected override void TimedOut(object sender, EventArgs args)
        {
            ld6.ReportDetail("LBand not initialised in time");
            ld6.ChangeStateAsync(this.nextState);
        }

        #endregion
    }
}
