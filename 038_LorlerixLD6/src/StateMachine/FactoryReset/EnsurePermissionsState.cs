/*
 * Acting as the configured administrator identity, grants the ld6user account full control of the
 * live configuration directory and of everything beneath it, then moves on to reboot. A failure
 * sets the factory reset error text and reports the state as failed. The reboot transition after
 * the impersonation block is requested whether or not the catch ran.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

using Lorlerix.LD6.Infrastructure;
using Lorlerix.API;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Utils;


namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    public class EnsurePermissionsState : LD6State
    {
        private static EnsurePermissionsState instance = new EnsurePermissionsState();

        EnsurePermissionsState()
            : base(
                name: "Ensure configuration permissions",
                onFailure: RebootLD6State.Instance)
        {
            thresholds = new API.Thresholds(60, 120, 180);
        }

        public static EnsurePermissionsState Instance
        {
            get
            {
                return instance;
            }
        }


        //
        // Protected Members
        //
        protected override void OnExecute(Machine stateMachine)
        {
            using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
            {
                try
                {
                    ResetConfiguration resetConfig = ld6.ShutdownData as ResetConfiguration;
     
                    DirectorySecurity dSecurity = Directory.GetAccessControl(resetConfig.liveConfigPath);
                    // The first rule covers the directory itself only; the second, being
                    // InheritOnly with container and object inheritance, applies to subfolders and
                    // files but not to the directory, so together they cover both.
                    dSecurity.AddAccessRule(new FileSystemAccessRule("ld6user", FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                    dSecurity.AddAccessRule(new FileSystemAccessRule("ld6user", FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));


                    Directory.SetAccessControl(resetConfig.liveConfigPath, dSecurity);
                }
                catch (Exception ex)
                {
                    // ex.ToString puts the exception type and stack trace into the error text, not
                    // just the message.
                    FactoryResetErrorState.Instance.Error = "Failed to restore user permissions for configuration: " + ex.ToString();
                    ld6.StateFailed(FactoryResetErrorState.Instance.Error);
                }
            }

            ld6.ChangeStateAsync(RebootLD6State.Instance);
        }
    }
}
