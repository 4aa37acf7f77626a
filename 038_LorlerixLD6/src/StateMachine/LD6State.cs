using System.Linq;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.Utils.Win32;

namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    ///     Abstract base state for LD6 device state machine.
    /// </summary>
    public abstract class LD6State : State
    {
        /// <summary>
        ///     Pointer to the owner LD6 machine instance.
        /// </summary>
        protected LD6 ld6;

        /// <summary>
        ///     Ctor - set failure state.
        /// </summary>
        public LD6State(string name) : this(name, PrepareForRebootState.Instance) { }

        /// <summary>
        ///     Ctor - set failure state.
        /// </summary>
        public LD6State(string name, LD6State onFailure)
            : base(name, onFailure) { }

        #region Events

        /// <summary>
        ///     Receive TTP event.
        /// </summary>
        public virtual void OnTTPEvent(Device.TTP.ITTPInfo info) { }

        /// <summary>
        ///     Received USB device plug/unplug notification.
        /// </summary>
        public virtual void OnUSBDetectorEvent(LD6.USBInfo info, DriveDetectorEventArgs detectorInfo) { }

        /// <summary>
        ///     Receive external application event.
        /// </summary>
        public virtual void OnExternalAppEvent(LD6.ExternalAppInfo info, string appID) { }

        /// <summary>
        ///     Receive Out of Band channel event.
        /// </summary>
        public virtual void OnOutOfBandAlert(Lorlerix.API.Logging.IEventReport oobAlert) { }

        /// <summary>
        ///     Receive addin update event
        /// </summary>
        public virtual void OnAddinEvent(LD6.AddinUpdate info, string deviceType) { }

        /// <summary>
        /// Receive update event from host web service.
        /// </summary>
        public virtual void OnHostUpdateEvent(LD6.HostUpdate update) { }

        /// <summary>
        ///     Receive system shutdown notification.
        /// </summary>
        public virtual void OnShutdownEvent(LD6.ShutdownAction action) { }

        /// <summary>
        ///     Receive notification that the host app has triggered an external app.
        /// </summary>
        public virtual void OnHostApplicationRequest(string appID) { }

        #endregion

        #region Utility functions

        /// <summary>
        ///     Check whether the system has a functional D: drive or not.
        /// </summary>
        public bool HaveD
        {
            get
            {
                // Directory.Exists returns false instead of throwing when the drive is absent, not
                // ready or not accessible, so a drive letter without usable media counts as
                // missing.
                if (System.IO.Directory.Exists("d:\\"))
                {
                    return true;
                }
                // Even with no D: drive, this file on C: makes the property report true; only the
                // file's existence is checked, not its contents.
                if (System.IO.File.Exists("c:\\Lorlerix.UnlikelyToBeGuessed"))
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Logic

        /// <summary>
        ///     Triggered when the state machine is created.
        /// </summary>
        protected override void OnPrepare(Lorlerix.API.Tools.StateMachine.Machine stateMachine)
        {
            base.OnPrepare(stateMachine);
            // The cast throws InvalidCastException if the preparing machine is not an LD6, so
            // these states can only belong to an LD6.
            ld6 = (LD6)stateMachine;
            // This runs after ld6 is assigned and after base preparation, so overrides can rely on
            // ld6.
            OnLD6Prepare();
        }

        /// <summary>
        ///     Triggered when the state machine instance is bound to the parent LD6 device.
        /// </summary>
        protected virtual void OnLD6Prepare() { }

        #endregion
    }
}
