/*
 * Runs the exe parameter with the cmdline arguments in a chosen working folder, and on unwind runs
 * the same exe with the unwind arguments when they are given. A non-zero exit code makes
 * Utils.Execute throw, which fails the step.
 */
using System.Collections.Generic;
using System.IO;

namespace Install
{
    // Executes a command line with current working directory set
    public class ExecTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "exe");
            return new ExecTransaction(name, parameters);
        }


        public ExecTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            ExecuteApp(GetParameter("cmdline", ""));
        }
        protected override void DoUnwind()
        {
            string unwind = GetParameter("unwind", "");
            if(unwind != "")
                ExecuteApp(unwind);
        }

        void ExecuteApp(string cmdLine)
        {
            string exe = Parameters["exe"];
            // dir is not combined with InputFolder, so a relative dir resolves against the current
            // directory.
            string dir = GetParameter("dir", Context.InputFolder);

            // Execute in a custom directory without changing the static directory
            string currentDirectory = Directory.GetCurrentDirectory();
            try
            {
                // The current directory is process-wide, so it is restored in finally even when
                // the run throws.
                Directory.SetCurrentDirectory(dir);
                Utils.Execute(exe, LogOutput, cmdLine);
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDirectory);
            }

        }

    }
}
