using System;
using System.Diagnostics;
using System.Threading;

namespace Lorlerix.Utils
{
    /// <summary>
    /// Carries the executable and the Process object for a failed external run.
    /// </summary>
    public class ExternalAppException : System.Exception
    {
        public ExternalAppException(string exe, Process process, string message)
            : base(message)
        {
            Executable = exe;
            Process = process;
        }
        public ExternalAppException(string exe, Process process, Exception caught)
            : base("Exception when starting program", caught)
        {
            Executable = exe;
            Process = process;
        }

        public string Executable { get; private set; }
        public Process Process { get; private set; }
    }

    /** @brief Wrapper class for starting an external executable and reading its output.
     * Create a new instance for any executable to call.
     **/
    public class ProcessStarter
    {
        /** @brief Initialises basic members of process starter for calling executable given. **/
        public ProcessStarter(string exe)
        {
            exePath = exe;
            CommandLineArguments = "";
            // By default a non-zero exit code is not treated as an error.
            AllowNonZeroExit = true;
            // TimeSpan.Zero means no time limit in OpenUI.
            TimeLimit = TimeSpan.Zero;
        }

        #region methods for specific behaviour
        /** @brief Invokes the process starter to execute the executable once.
		 * The standard output from the executable is redirected into a string and returned.
         * @return String from standard output of the program.
         * @exception ExternalAppException Wraps possible exceptions of: the program was not found; the
         *                                 program exited with non-zero status. You can stop the exception
         *                                 asserting AllowNonZeroExit if you know your return code isn't an error.
         * @see ProcessStarter::AllowNonZeroExit
         **/
        public string ExecuteAndReadOutput()
        {
            string ret = "";
            Process p = new Process();
            try
            {
                p.StartInfo = CreateProcessInfo(false, true);
                p.Start();
                // All output is read before WaitForExit, which avoids a deadlock when the output
                // buffer fills.
                ret = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            catch (Exception e)
            {
                // Start failures and read failures are wrapped with the exe path.
                throw new ExternalAppException(exePath, p, e);
            }

            // The process object is still kept after exit, so ExitCode can be read here.
            if (!AllowNonZeroExit && p.ExitCode != 0)
                throw new ExternalAppException(exePath, p, "Non-zero exit code: " + ret.Trim().Replace("\0", ""));

            return ret;
        }


        /** @brief Executes the process starter's executable, calling a delegate on each line of output.
         * Each line is trimmed and NULL bytes are removed before the delegate is called.
         * If the process starter cannot start the process, or AllowNonZeroExit is false and the program
         * returns non-zero, you will receive an ExternalAppException.
         * @param stdoutHandler Delegate to be called for each line of ordinary standard output.
         * @exception ExternalAppException Wraps possible CLR error such as non-existing executable. Also thrown if
         *                                 AllowNonZeroExit is false and the program returns non-zero.
         * @see ProcessStarter::AllowNonZeroExit
         **/
        public void ExecuteAndReadIncremental(StreamOutHandler stdoutHandler)
        {
            Process p = new Process();
            try
            {
                p.StartInfo = CreateProcessInfo(false, true);
                p.Start();
                string line = p.StandardOutput.ReadLine();
                while (line != null)
                {
                    // Lines are still read with no handler, so the child does not block on full
                    // output.
                    if (stdoutHandler != null)
                        stdoutHandler(this, line.Trim().Replace("\0", ""));
                    line = p.StandardOutput.ReadLine();
                }
                p.WaitForExit();
            }
            catch (Exception e)
            {
                throw new ExternalAppException(exePath, p, e);
            }

            if (!AllowNonZeroExit && p.ExitCode != 0)
                throw new ExternalAppException(exePath, p, "Non-zero exit code");

            return;
        }

		/** @brief Starts the executable and waits until the main window of the child process appears.
         * @exception ExternalAppException Wraps possible problems with invoking the executable given.
         * @see ProcessStarter::TimeLimit
         **/
        public Process OpenUI()
        {
            Process p = new Process();
            try
            {
                p.StartInfo = CreateProcessInfo(false, false);
                p.Start();
                // WaitForInputIdle throws for a program without a GUI, and the catch wraps that as
                // well.
                if (!p.WaitForInputIdle())
                    throw new ArgumentException("Executable has no message pump");

                bool timeLimit = TimeLimit.Ticks > 0;
                DateTime start = DateTime.Now;
                IntPtr handle = p.MainWindowHandle;
                // Polls every 100 ms until a window appears, the time limit passes, or the process
                // exits.
                while (handle == IntPtr.Zero)
                {
                    // Wait for the main window to appear. By refreshing the handle from the process repeatedly
                    // we also pick up dialog handles making it possible to wait for a dialog to appear if the
                    // executable isn't designed to have a main window.
                    Thread.Sleep(100);

                    if (timeLimit && (DateTime.Now - start) > TimeLimit)
                        throw new TimeoutException("Executable did not start in the allowed time");

                    // The window didn't appear... make sure it didn't just quit for another reason.
                    if (p.HasExited)
                        throw new ArgumentException("Given executable did not start");

                    // Refresh is needed, because MainWindowHandle is cached after the first read.
                    p.Refresh();
                    handle = p.MainWindowHandle;
                }

                return p;
            }
            catch (Exception e)
            {
                throw new ExternalAppException(exePath, p, e);
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Runs the exe once and returns all of its standard output. It throws on a start failure
        /// but not on a non-zero exit.
        /// </summary>
        public static string popen(string exe, string arguments)
        {
            ProcessStarter p = new ProcessStarter(exe);
            p.CommandLineArguments = arguments;
            return p.ExecuteAndReadOutput();
        }
        public static Process fork(string exe)
        {
            ProcessStarter p = new ProcessStarter(exe);
            return p.OpenUI();
        }
        private ProcessStartInfo CreateProcessInfo(bool useShell, bool redirectOutput)
        {
            // Assume executable is in user's path and main directory
            ProcessStartInfo info = new ProcessStartInfo(exePath, CommandLineArguments);
            // UseShellExecute must be false for output redirection and for UserName and Password
            // to take effect.
            info.UseShellExecute = useShell;
            info.RedirectStandardOutput = redirectOutput;
            info.CreateNoWindow = true;
            // Unset credentials and working directory are left to the ProcessStartInfo defaults.
            if (UserName != null)
                info.UserName = UserName;
            if (Password != null)
                info.Password = Password;
            if (WorkingDirectory != null)
                info.WorkingDirectory = WorkingDirectory;
            return info;
        }
        #endregion

        #region properties
        /** @brief GetSet individual command line arguments to the executable **/
        public string CommandLineArguments { get; set; }
        /** @brief Sets a time limit to starting the executable; invokes exception if limit exceeded.    */
        public TimeSpan TimeLimit { get; set; }
        /** @brief GetSet whether the process starter accepts non-zero exit values **/
        public bool AllowNonZeroExit { get; set; }

        public string UserName { get; set; }
        public System.Security.SecureString Password { get; set; }
        public string WorkingDirectory{get; set;}

        private string exePath;
        #endregion

        /** @brief Delegate to allow a function to be called with each line of output from the executable.
         * @see ProcessStarter::ExecuteAndReadIncremental(StreamOutHandler)
         **/
        public delegate void StreamOutHandler(ProcessStarter starter, string text);
    }
}
