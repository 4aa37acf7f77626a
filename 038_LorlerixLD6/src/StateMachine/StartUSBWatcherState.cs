/*
 * Starts USB drive detection by giving a new DriveDetector to ld6.EnableUSBDetector, then moves to
 * DisableWriteFiltersState. That state is also the one passed to the base constructor.
 */
using static IXMETRA.Timer;
using Lorlerix.API;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils.Win32;

namespace Lorlerix.LD6.StateMachine
{
    public class StartUSBWatcherState : LD6State
    {
        private static StartUSBWatcherState instance = new StartUSBWatcherState();
        public static StartUSBWatcherState Instance { get { return instance; } }
        
        private StartUSBWatcherState() : 
            base("Starting USB Watcher", DisableWriteFiltersState.Instance) { }
       
        protected override void OnExecute(Machine stateMachine)
        {
            ld6.EnableUSBDetector(new DriveDetector());
            ld6.ChangeStateAsync(DisableWriteFiltersState.Instance);
        }
    }
}
