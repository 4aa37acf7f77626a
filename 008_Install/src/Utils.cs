/*
 * File-system, process and logging helpers shared by the transactions. The file helpers treat a
 * path as an existing file or an existing directory and ignore missing targets, while copy and
 * move overwrite what is already there. Log writes to one static log file chosen by PrepareLog,
 * filtered by the static verbosity, and forwards each line to LogEntry subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorlerix.Utils;

namespace Install
{
    internal class Utils
    {
        public static bool Exists(string fileOrDir)
        {
            return File.Exists(fileOrDir) || Directory.Exists(fileOrDir);
        }
        public static void EnsureDirectory(string directory)
        {
            // A file at the directory's path is deleted so the directory can be created in its
            // place; an existing directory only has read-only cleared.
            if (File.Exists(directory))
            {
                // there may be a file with the same name!
                Utils.Log(LogVerbosity.Detailed, "Deleting " + directory);
                File.Delete(directory);
            }
            if (Directory.Exists(directory))
                EnsureWritable(directory);
            else
            {
                Utils.Log(LogVerbosity.Detailed, "Creating " + directory);
                Directory.CreateDirectory(directory);
            }
        }
        public static void EnsureRemoved(string path)
        {
            // A path that is neither a file nor a directory is silently ignored.
            if (File.Exists(path))
                RemoveFile(path);
            else if (Directory.Exists(path))
                RemoveDirectory(path);
        }
        public static void RemoveFile(string file)
        {
            EnsureWritable(file);
            Utils.Log(LogVerbosity.Detailed, "Deleting " + file);
            File.Delete(file);
        }
        public static void RemoveDirectory(string directory)
        {
            // Read-only is cleared on the folder and every nested file and folder first, so a
            // read-only entry does not stop the recursive Directory.Delete.
            var attributes = File.GetAttributes(directory);
            File.SetAttributes(directory, attributes & ~FileAttributes.ReadOnly);
            foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                EnsureWritable(file);
            foreach (string dir in Directory.GetDirectories(directory, "*", SearchOption.AllDirectories))
                EnsureWritable(dir);
            Utils.Log(LogVerbosity.Detailed, "Deleting " + directory);
            Directory.Delete(directory, true);
        }
        public static void EnsureWritable(string path)
        {
            var attributes = File.GetAttributes(path);
            File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
        }

        public static void EnsureCopy(string source, string destination)
        {
            Utils.Log(LogVerbosity.Detailed, "Copying " + source + " -> " + destination);
            if (File.Exists(source))
            {
                // A file copied onto an existing folder keeps its name inside it; otherwise the
                // parent folder of destination is ensured and the file is copied to destination
                // itself, overwriting.
                if (Directory.Exists(destination))
                    destination = Path.Combine(destination, Path.GetFileName(source));
                else
                {
                    var directory = Path.GetDirectoryName(destination);
                    Utils.EnsureDirectory(directory);
                }
                File.Copy(source, destination, true);
            }
            else
            {
                // Any source that is not a file is copied as a folder tree merged into
                // destination: same-named files are overwritten and extra destination files are
                // kept.
                Directory.CreateDirectory(destination);
                var curDir = Directory.GetCurrentDirectory();
                // The full destination is resolved before the current directory changes, because a
                // relative destination would otherwise resolve inside source.
                var fullDest = Path.GetFullPath(destination);
                try
                {
                    Directory.SetCurrentDirectory(source);
                    // From inside source the enumerated paths are relative, e.g. ".\bin\x.dll",
                    // which Path.Combine turns into fullDest\.\bin\x.dll. Folders are all created
                    // before any file is copied, so every file's parent exists.
                    foreach (var dir in Directory.GetDirectories(".", "*", SearchOption.AllDirectories))
                    {
                        var newDir = Path.Combine(fullDest, dir);
                        Utils.Log(LogVerbosity.Detailed, "Creating dir  " + newDir);
                        Directory.CreateDirectory(newDir);
                    }
                    foreach (var file in Directory.GetFiles(".", "*", SearchOption.AllDirectories))
                    {
                        var newFile = Path.Combine(fullDest, file);
                        Utils.Log(LogVerbosity.Detailed, "Copying " + file + " -> " + newFile);
                        File.Copy(file, newFile, true);
                    }
                }
                finally
                {
                    // The process-wide current directory is restored even when a copy throws.
                    Directory.SetCurrentDirectory(curDir);
                }
            }
        }

        public static void EnsureMoved(string source, string destination)
        {
            if (File.Exists(source))
            {
                if (Directory.Exists(destination))
                    destination = Path.Combine(destination, Path.GetFileName(source));
                // An existing target file is removed first because File.Move does not overwrite.
                if (File.Exists(destination))
                    RemoveFile(destination);
                Utils.Log(LogVerbosity.Detailed, "Moving " + source + " -> " + destination);
                File.Move(source, destination);
            }
            else if (Directory.Exists(source))
            {
                // Whatever is at destination, file or folder, is removed before the folder is
                // moved; a source that does not exist is ignored.
                EnsureRemoved(destination);
                Utils.Log(LogVerbosity.Detailed, "Moving " + source + " -> " + destination);
                Directory.Move(source, destination);
            }
        }
        /// <summary>
        /// Arguments are joined with single spaces and are not quoted, so an argument with spaces
        /// must be wrapped with Quote first. This overload returns all standard output.
        /// </summary>
        public static string Execute(string pathToExe, params string[] cmdLineArguments)
        {
            var starter = new ProcessStarter(pathToExe);
            // With non-zero exit disallowed, ProcessStarter throws ExternalAppException when the
            // program exits with a non-zero code.
            starter.AllowNonZeroExit = false;
            starter.CommandLineArguments = string.Join(" ", cmdLineArguments);
            Utils.Log(LogVerbosity.Detailed, "Executing " + pathToExe + " " + starter.CommandLineArguments);
            return starter.ExecuteAndReadOutput();
        }
        public static void Execute(string pathToExe, ProcessStarter.StreamOutHandler outputHandler, params string[] cmdLineArguments)
        {
            var starter = new ProcessStarter(pathToExe);
            starter.AllowNonZeroExit = false;
            starter.CommandLineArguments = string.Join(" ", cmdLineArguments);
            Utils.Log(LogVerbosity.Detailed, "Executing " + pathToExe + " " + starter.CommandLineArguments);
            starter.ExecuteAndReadIncremental(outputHandler);
        }
        public static void AssertFileSystemTypes(string test1, string test2)
        {
            var test1IsFile = File.Exists(test1);
            var test2IsFile = File.Exists(test2);
            var test1IsDir = Directory.Exists(test1);
            var test2IsDir = Directory.Exists(test2);

            // Only a file paired with a directory is rejected; missing paths and two paths of the
            // same kind pass.
            if ((test1IsFile && (test2IsDir != false)) || (test2IsFile && (test1IsDir != false)))
                throw new ArgumentException("Input parameters incompatible");
        }
        /// <summary>
        /// Patterns are split on '|'. A pattern containing '*' is matched against files, then
        /// folders, directly in searchDirectory and not recursively. A pattern without '*' is
        /// joined to searchDirectory whether it exists or not. Example: "*.log|data" in C:\app
        /// gives the top-level entries matching *.log, then C:\app\data.
        /// </summary>
        public static List<string> Glob(string input, string searchDirectory)
        {
            List<string> results = new List<string>();
            // A missing search folder yields an empty list, even for plain names.
            if (!Directory.Exists(searchDirectory))
                return results;
            foreach (var split in input.Split('|'))
            {
                if (split.Contains("*"))
                {
                    foreach (var file in Directory.GetFiles(searchDirectory, split))
                        results.Add(file);
                    foreach (var dir in Directory.GetDirectories(searchDirectory, split))
                        results.Add(dir);
                }
                else
                    results.Add(Path.Combine(searchDirectory, split));
            }
            return results;
        }
        public static string Quote(string parameter)
        {
            // Adds double quotes around the value without escaping any quotes inside it.
            return '"'+parameter+'"';
        }
        #region Log Mgmt

        private static LogVerbosity logVerbosity = LogVerbosity.Summary;

        public static LogVerbosity LogVerbosity
        {
            get { return Utils.logVerbosity; }
            set { Utils.logVerbosity = value; }
        }

        public delegate void LogHandler(string message);

        private static event LogHandler logEntryHandlers;

        public static event LogHandler LogEntry
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                logEntryHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                logEntryHandlers -= value;
            }
        }
        /// <summary>
        /// Until PrepareLog runs, logging goes to this relative file, resolved against the current
        /// directory at each write.
        /// </summary>
        private static string logFile = @".\unnamed.log";
        public static string LogFile { get { return logFile; } }
        public static string PrepareLog(string folder, string logPrefix, string scriptName)
        {
            EnsureDirectory(folder);
            // The name is the prefix, the machine name, the start time and "log" joined by dots.
            // The time uses hyphens because colons are not allowed in Windows file names.
            logFile = Path.Combine(folder, string.Join(".", logPrefix, Environment.MachineName, DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss"), "log"));
            Utils.Log(LogVerbosity.Summary, string.Format("Install started with script '{0}', executing within '{1}'", scriptName, folder));
            foreach (System.Collections.DictionaryEntry env in Environment.GetEnvironmentVariables())
                Utils.Log(LogVerbosity.Summary, string.Format("Environment: '{0}' = '{1}'", env.Key, env.Value));
            return logFile;
        }
        public static void Log(LogVerbosity level, string message)
        {
            // Levels compare by enum order, so with verbosity Summary a Detailed or Verbose
            // message is dropped, and Silent drops everything.
            if (logVerbosity == LogVerbosity.Silent || level>logVerbosity)
                return;
            string line = DateTime.Now.ToString("hh:mm:ss.fff") + ": " + message;
            // The file is opened and closed for every line, so the log on disk is complete after
            // each call.
            using (var log = File.AppendText(LogFile))
            {
                log.WriteLine(line);
            }
            // The handler list is copied first, so a subscriber removed on another thread cannot
            // leave a null between the check and the call.
            var handlers = logEntryHandlers;
            if (handlers != null)
                handlers(line);
        }
        #endregion
    }
    public enum LogVerbosity
    {
        /// <summary>
        /// Declaration order is the scale that Log compares against, so reordering changes which
        /// messages are written.
        /// </summary>
        Silent,
        Summary,
        Detailed,
        Verbose
    }
}
