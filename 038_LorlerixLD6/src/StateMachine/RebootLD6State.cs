/*
 * Asks Windows to reboot with the reboot and force-if-hung flags combined. On success this state
 * moves to no other state. An exception becomes a failed state whose message starts with "Reboot
 * refused:".
 */
using System;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Utils.Win32;

namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    /// Reboots the unit, forcing hung applications closed. NextState is where the machine goes
    /// when Windows refuses the reboot.
    /// </summary>
    public class RebootLD6State : LD6State
    {
        private static RebootLD6State instance = new RebootLD6State();

        private RebootLD6State()
            : base("Rebooting LD6", null)
        {
        }

        public static RebootLD6State Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Backed by the base's failure target, which the constructor leaves null. The instance is
        /// shared, so a value set here stays in force for every later reboot.
        /// </summary>
        public State NextState
        {
            get { return this.onFailure; }
            set { this.onFailure = value; }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            ld6.UpdateStatus("Restarting LD6");
            ld6.Log(this, "Restarting LD6", EventType.Debug);
            try
            {
                ExitPC.DoExitWin((int)ExitPC.ExitOption.EWX_REBOOT | (int)ExitPC.ExitOption.EWX_FORCEIFHUNG);
            }
            catch (Exception ex)
            {
                ld6.StateFailed("Reboot refused: " + ex.Message);
            }
        }
    }
}
