/*
 * Acting as the administrator identity, checks that the factory-default configuration directory
 * exists and deletes any earlier backup directory with all its contents, then moves on to stopping
 * external applications. A missing factory directory fails the state with an error for
 * FactoryResetErrorState and goes no further.
 */
using System;
using System.IO;

using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;
using Lorlerix.API;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    public class VerifyResetInputState : LD6State
    {
        private static VerifyResetInputState instance = new VerifyResetInputState();

        VerifyResetInputState()
            : base(
                name: "Verify Reset Input Files",
                onFailure: FactoryResetErrorState.Instance)
        {
            this.Error = "An error occurred";
        }

        public static VerifyResetInputState Instance
        {
            get
            {
                return instance;
            }
        }


        //***********************************************************

        public string Error { get; set; }


        //
        // Protected Members
        //
        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            // ShutdownData must hold a ResetConfiguration; the as cast yields null for any other
            // object, and the path reads below would then throw.
            ResetConfiguration resetConfig = ld6.ShutdownData as ResetConfiguration;

            using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
            {
                if(!Directory.Exists(resetConfig.factoryConfigPath)) {
                    FactoryResetErrorState.Instance.Error = "No factory-default config files exist";
                    ld6.StateFailed(FactoryResetErrorState.Instance.Error);
                    return;
                }

                if (Directory.Exists(resetConfig.backupPath))
                {
                    // The recursive flag removes the old backup even when it still holds files and
                    // subfolders.
                    Directory.Delete(resetConfig.backupPath, true);
                }
            }

            ld6.ChangeStateAsync(StopExternalApps.Instance);
        }
    }
}
