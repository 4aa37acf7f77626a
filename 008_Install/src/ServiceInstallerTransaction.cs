using System;
using System.Collections.Generic;
using System.IO;

namespace Install
{
    // Installs or uninstalls a .NET service with .InstallUtils
    public class ServiceInstallerTransaction : Transaction
    {
        /// <summary>
        /// Installs or removes a service with installutil. It can also open or close the firewall
        /// and kill leftover processes after removal.
        /// </summary>
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "target", "action");
            return new ServiceInstallerTransaction(name, parameters);
        }

        // String parameters
        private string target = "";
        // Boolean parameters
        private bool installing = true;
        // other
        private bool fromGUI;
        private FirewallTransaction firewallTXO;
        private bool forceClose;

        public ServiceInstallerTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            target = Parameters["target"];
            // Any action other than "install", in any case, means uninstall.
            installing = Parameters["action"].ToLower() == "install";

            // If this is from GUI; copy executable to new name to separate from main service install
            fromGUI = GetParameter("fromgui", "false").ToLower() == "true";

            // Check UpdateFirewall setting
            bool fw = GetParameter("updatefirewall", "false").ToLower() == "true";

            // Kill running service
            forceClose = GetParameter("forceclose", "false").ToLower() == "true";

			// Make target absolute before we do anything else
			target = Path.Combine(Context.InputFolder, target);

			if (fromGUI)
            {
                // Same target but with ".Service.exe" appended before exe
                string guiTarget = target.Replace(".exe", ".Service.exe");
                // Every ".exe" in the path is replaced, not just the last one. For example,
                // a:\x.exe becomes a:\x.Service.exe.
                Utils.EnsureCopy(target, guiTarget);
                target = guiTarget;
            }

			DoInstall(installing);

			if (fw)
			    DoFirewallUpdate();

			// Kill running services process if we've uninstalled the service and want to be sure they aren't running
			if (!installing && forceClose)
			    DoForceClose();
		}

		private void DoForceClose()
		{
			// Kill all the exes that match the target to make sure they're not running!
			// Only if we want to close (should always do this, but in an emergency situation killing the service
			// can have very bad consequences for the system state)
			Parameters["matchexe"] = target.Substring(target.LastIndexOf('\\') + 1);
			KillProcessTransaction kp = new KillProcessTransaction(Name + "(forceclose)", Parameters);
			kp.Context = Context;
			kp.Execute();
		}

        private void DoFirewallUpdate()
        {
            // Parameters is rewritten so the firewall step sees the matching open or close action
            // and the absolute target.
            Parameters["action"] = (installing) ? "open" : "close";
            Parameters["target"] = target;

            firewallTXO = new FirewallTransaction(Name + " (firewall)", Parameters);
            firewallTXO.Context = Context;
            firewallTXO.Execute();
        }

        protected override void DoUnwind()
        {
            // Undoes by running the opposite installutil action.
            DoInstall(!installing);
			if (firewallTXO != null)
				firewallTXO.Unwind();

			// Moves the directory containing thisTarget to thisTarget+'.failed'
			string targetPath = Path.GetDirectoryName(target);

            // After a failed install, the whole folder holding the target is moved to a ".failed"
            // folder beside it.
            if (installing)
			{
				string failedPath = targetPath + ".failed";
				Utils.EnsureRemoved(failedPath);
				Utils.EnsureMoved(targetPath, failedPath);
			}
        }

        /// <summary>
        /// installutil is called through a fixed v2.0.50727 framework path. Uninstall passes "/u"
        /// before the quoted path.
        /// </summary>
        private void DoInstall(bool install)
        {
            string exepath = Utils.Quote(target);
            // Execute .NET InstallUtil to install service
            // To uninstall, install with "/u" parameter
            if(install)
                Utils.Execute(@"c:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\installutil.exe", LogOutput, exepath);
            else
                Utils.Execute(@"c:\WINDOWS\Microsoft.NET\Framework\v2.0.50727\installutil.exe", LogOutput, "/u", exepath);

        }
    }
}
