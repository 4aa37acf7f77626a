/*
 * Kills every process that ProcessTool.GetProcesses returns for the matchexe parameter and logs
 * each id and name at Verbose level. Unwind does nothing, so killed processes are not restarted.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Install
{
    public class KillProcessTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "matchexe");
            return new KillProcessTransaction(name, parameters);
        }

		// Kills all processes matching the exe name given
		public KillProcessTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            var matchName = Parameters["matchexe"];

            var processList = ProcessTool.GetProcesses(matchName);
            foreach (Process p in processList)
            {
                Utils.Log(LogVerbosity.Verbose, "Killing process " + p.Id + " - " + p.ProcessName);
                // The loop has no catch, so a Kill that throws stops the remaining kills and fails
                // the transaction.
                p.Kill();
            }
        }
        protected override void DoUnwind()
        {
        }
    }
}
