using System;
using System.IO;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Utils;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.FactoryReset;

namespace Lorlerix.LD6.StateMachine
{
   /// <summary>
   /// Rolls back a failed upgrade by swapping the install folders, then reboots.
   /// </summary>
   public class RestoreOldConfigurationState : LD6State
   {
      // we want a singleton for this class
      static private RestoreOldConfigurationState instance = new RestoreOldConfigurationState();

      // prevent anyone else from instantiating this class
      private RestoreOldConfigurationState() : base("Restoring old configuration", RebootLD6State.Instance)
      {
      }

      static public RestoreOldConfigurationState Instance
      {
         get
         {
            return instance;
         }
      }

      protected override void OnExecute(Machine stateMachine)
      {
         // The moves run as the admin user because the install folders need rights the normal
         // account lacks.
         using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
         {
            // Order matters: the failed tree must leave d:\Lorlerix before the previous tree can
            // take its name. If a move throws, it escapes this method.
            Directory.Move(@"d:\Lorlerix", @"d:\Lorlerix.failed");
            Directory.Move(@"d:\Lorlerix.previous", @"d:\Lorlerix");
            // Save the failed upgrade in d:\Lorlerix\Logs\FailedUpgrades\<UTC Time of this rollback in ISO8601 format with dashes instead of colons>
            string FailedUpgradesPath = @"d:\Lorlerix\Logs\FailedUpgrades";
            if (!Directory.Exists(FailedUpgradesPath))
            {
                Directory.CreateDirectory(FailedUpgradesPath);
            }
            // Colons are not allowed in Windows paths, hence the dashes; two rollbacks in the same
            // second would collide on the same name.
            string ArchivePath = Path.Combine(FailedUpgradesPath, DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH-mm-ss"));
            Directory.Move(@"d:\Lorlerix.failed", ArchivePath);
            ld6.ChangeStateAsync(RebootLD6State.Instance);
         }
      }
   }
}
