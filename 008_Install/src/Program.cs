/*
 * Parses command-line flags into an Options object, resolves the transaction file and log
 * location, ends the launching process in live mode, then runs the Install form with those
 * settings. Whatever happens inside, the finally block copies the log to an archive folder when
 * one is requested, and reboots only in live mode with the reboot flag set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Lorlerix.Utils.Win32;

namespace Install
{
    static class Program
    {
        /// <summary>
        /// Holds the parsed command-line settings; the initializers are the defaults for any flag
        /// not given.
        /// </summary>
        private class Options
        {
            public bool liveInstall = false;
            /// <summary>
            /// Set only together with liveInstall by --live/-l; otherwise it stays 0 and is not
            /// read.
            /// </summary>
            public int callingPID;
            public bool autoReboot = false;
            public string archiveFolder = null;
            public bool topmostWindow = false;
            public bool framelessWindow = false;
            public bool interactive = false;
            public bool attemptRewind = true;
            public LogVerbosity logVerbosity = LogVerbosity.Detailed;
        }
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Created before the try so the finally block can read it even when ParseOptions
            // throws; those defaults mean no archive copy and no reboot.
            Options options = new Options();
            try
            {
                List<string> outputArgs = new List<string>();
                options = ParseOptions(args, outputArgs);


                string transactionFile = "";
                // Only the first positional argument is used, with surrounding quotes stripped,
                // including any added by Utils.Quote during parsing.
                if (outputArgs.Count > 0)
                    transactionFile = Path.GetFullPath(outputArgs[0].Trim('"'));
                else
                {
                    // Without a positional argument the file sits beside the executable with its
                    // extension swapped, e.g. C:\Setup\Install.exe gives C:\Setup\Install.inst.
                    string entry = Assembly.GetEntryAssembly().Location;
                    string prefix = Path.GetFileNameWithoutExtension(entry);
                    prefix += ".inst";
                    transactionFile = Path.Combine(Path.GetDirectoryName(entry), prefix);
                }
                string folder = Path.GetDirectoryName(transactionFile);
                Utils.LogVerbosity = options.logVerbosity;
                Utils.PrepareLog(folder, Path.GetFileNameWithoutExtension(transactionFile), transactionFile);
                if (options.liveInstall)
                    KillCallingProgram(options.callingPID);
                Install install = new Install(options.framelessWindow, transactionFile, folder);
                install.BatchMode = options.liveInstall;
                install.AutoReboot = options.autoReboot;
                install.TopMost = options.topmostWindow;
                install.Interactive = options.interactive;
                install.AutoRewind = options.attemptRewind;
                Application.Run(install);
            }
            catch(Exception ex)
            {
                // Failures in parsing, log setup, killing the caller or the form all end here and
                // are only logged.
                Utils.Log(LogVerbosity.Summary, "Caught exception running installer: " + ex.ToString());
            }
            finally
            {
                // Reboot needs both --live and --reboot; --reboot alone is ignored.
                bool autoReboot = options.liveInstall && options.autoReboot;
                if (options.archiveFolder != null)
                {
                    Utils.Log(LogVerbosity.Summary, "Copying upgrade log to " + options.archiveFolder);
                    // Logged before the copy so the archived log contains it.
                    if (autoReboot)
                        Utils.Log(LogVerbosity.Summary, "Performing required reboot...");
                    Utils.EnsureCopy(Utils.LogFile, Path.Combine(options.archiveFolder, Path.GetFileName(Utils.LogFile)));
                }
                // EWX_FORCEIFHUNG forces the restart when processes stop responding.
                if (autoReboot)
                    ExitPC.DoExitWin((int)ExitPC.ExitOption.EWX_REBOOT | (int)ExitPC.ExitOption.EWX_FORCEIFHUNG);
            }
        }
        /// <summary>
        /// Flags taking a value consume the next element via ++i, so a missing value throws
        /// IndexOutOfRangeException and a non-numeric PID throws FormatException, both caught in
        /// Main.
        /// </summary>
        private static Options ParseOptions(string[] inputArgs, List<string> outputArgs)
        {
            Options options = new Options();
            Regex whiteSpace = new Regex(@"\s+");
            for (int i = 0; i < inputArgs.Length; i++)
            {
                string arg = inputArgs[i];
                if (arg == "--live" || arg == "-l")
                {
                    options.liveInstall = true;
                    options.callingPID = int.Parse(inputArgs[++i]);
                }
                else if (arg == "--reboot" || arg == "-r")
                    options.autoReboot = true;
                else if (arg == "--archive" || arg == "-a")
                    options.archiveFolder = inputArgs[++i];
                else if (arg == "--top" || arg == "-t")
                    options.topmostWindow = true;
                else if (arg == "--interactive" || arg == "-i")
                    options.interactive = true;
                else if (arg == "--verbosity" || arg == "-v")
                {
                    // Matching ignores case; an unrecognized level keeps the default Detailed.
                    switch (inputArgs[++i].ToLower())
                    {
                        case "silent": options.logVerbosity = LogVerbosity.Silent; break;
                        case "detailed": options.logVerbosity = LogVerbosity.Detailed; break;
                        case "summary": options.logVerbosity = LogVerbosity.Summary; break;
                        case "verbose": options.logVerbosity = LogVerbosity.Verbose; break;
                    }
                }
                else if (arg == "--frameless" || arg == "-f")
                    options.framelessWindow = true;
                else if (arg == "--norewind" || arg == "-n")
                    options.attemptRewind = false;
                else if (whiteSpace.Match(arg).Success)
                    outputArgs.Add(Utils.Quote(arg));
                else
                    outputArgs.Add(arg);
            }
            return options;
        }
        /// <summary>
        /// ArgumentException from GetProcessById means no such process is running, which is logged
        /// and tolerated; other failures propagate to Main.
        /// </summary>
        private static void KillCallingProgram(int pid)
        {
            try
            {
                Process callingProcess = System.Diagnostics.Process.GetProcessById(pid);
                callingProcess.Kill();
            }
            catch (ArgumentException)
            {
                // caller already dead, most likely.
                Utils.Log(LogVerbosity.Summary, "Caller already killed");
            }
        }
    }
}
