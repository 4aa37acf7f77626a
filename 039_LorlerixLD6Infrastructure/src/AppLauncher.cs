/*
 * Starts external applications as processes, tracks each one by its AppID, and raises events when
 * one starts, exits or is killed. LaunchAs runs an optional pre-processing hook, starts every
 * executable path, and places each window on launchScreen unless told not to. It then either
 * blocks until the process exits or subscribes ProcessExited; the post-processing hook, the exit
 * event and removal from the table happen in the finally block, ProcessExited or CloseApp.
 * Screen-1 calibration runs through generated batch scripts, and screen-2 calibration renames a
 * system32 file around its lifetime.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using Lorlerix.Utils;
using Lorlerix.Utils.Win32;
using Lorlerix.API.Logging;
using System.Security;
using System.Runtime.CompilerServices;
using System.IO;


namespace Lorlerix.LD6.Infrastructure
{
    public class AppLauncher
    {
        /// <summary>
        /// Win32 values used with ShowWindow, SetWindowPos and GetWindowLong; WS_OVERLAPPEDWINDOW
        /// holds the combined caption, border, system menu and min/max box style bits that are
        /// cleared for full-screen windows.
        /// </summary>
        private const uint SW_SHOWMAXIMIZED = 3;
        private const uint SWP_FRAMECHANGED = 0x0020;
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const uint WS_OVERLAPPEDWINDOW = 0x00CF0000;

        /// <summary>
        /// The screen-2 calibration hooks rename this file between these two names: the visible
        /// name while the calibration app runs, the hidden name otherwise.
        /// </summary>
        private string fileNameWhenHidden = Environment.ExpandEnvironmentVariables(@"%WinDir%\system32\_newdev.dll");
        private string fileNameWhenVisible = Environment.ExpandEnvironmentVariables(@"%WinDir%\system32\newdev.dll");
        #region Events
        public delegate void ApplicationHandler(AppLauncher launcher, string appID);

        public event ApplicationHandler ApplicationStarted;

        public event ApplicationHandler ApplicationExited;

        public event ApplicationHandler ApplicationKilled;
        #endregion

        #region Fields
        /// <summary>
        /// Running apps keyed by AppID. An entry exists from start until ProcessExited, CloseApp or
        /// the WaitForExit finally block removes it, and while it exists LaunchAs activates the app
        /// instead of starting it again.
        /// </summary>
        private Dictionary<string, Process> processes = new Dictionary<string,Process>();
        /// <summary>
        /// Hooks keyed by AppID; their int result is ignored by every caller here.
        /// </summary>
        private Dictionary<string, Func<int>> preProcessing = new Dictionary<string, Func<int>>();
        private Dictionary<string, Func<int>> postProcessing = new Dictionary<string, Func<int>>();
        private Screen launchScreen;
        #endregion

        #region Construction
        /// <summary>
        /// Registers the screen-2 calibration hooks; CommandLineArguments starts with a single
        /// empty entry, which covers apps with one executable path.
        /// </summary>
        public AppLauncher(Screen launchScreen)
        {
            this.launchScreen = launchScreen;
            User = null;
            Password = null;
            CommandLineArguments = new string[] { "" };
            WorkingDirectory = null;

            preProcessing[Settings.App.Screen2CalibrationAppID] = Screen2CalibrationPreProcessing;
            postProcessing[Settings.App.Screen2CalibrationAppID] = Screen2CalibrationPostProcessing;
        }
        #endregion

        #region Properties
        public Screen LaunchScreen
        {
            get { return launchScreen; }
        }

        public ICollection<string> AllApps
        {
            get { return processes.Keys; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an AppID that is not currently tracked.
        /// </summary>
        public Process this[string appID]
        {
            get { return processes[appID]; }
        }

        /// <summary>
        /// Indexed in parallel with ExternalApp.ExecutablePaths, so it needs at least as many
        /// entries as the launched app has paths.
        /// </summary>
        public string[] CommandLineArguments { get; set; }

        public string User { get; set; }

        public SecureString Password { get; set; }

        public string WorkingDirectory { get; set; }
        
        #endregion

        #region Commands
        public void Launch(ExternalApp app)
        {
            LaunchAs(app, User, Password);
        }

        /// <summary>
        /// Starts every executable path of the app under the given credentials, unless the app is
        /// already tracked, in which case its window is raised instead. With WaitForExit set, the
        /// call blocks, polling every two seconds until each process exits, and then runs the post
        /// hook and exit event itself; otherwise ProcessExited does that later.
        /// </summary>
        public void LaunchAs(ExternalApp app, string userName, SecureString password)
        {
            if (processes.ContainsKey(app.AppID))
            {
                Activate(app.AppID);
                return;
            }

            if (preProcessing.ContainsKey(app.AppID))
                preProcessing [app.AppID] ();

            try
            {
                for (int i = 0; i < app.ExecutablePaths.Length; i++)
                {
                    ProcessStarter starter = null;
                    // Screen-1 calibration starts through a batch script written next to the
                    // utility. A non-admin user impersonates the admin account while the script is
                    // built, and because the script carries the arguments, the starter gets none.
                    if (app.AppID == Settings.App.Screen1CalibrationAppID)
                    {
                        string scriptFileName = null;
                        bool isAdminUser = string.Compare(Environment.UserName, Settings.App.AdminUser, true) == 0;
                        if (isAdminUser)
                        {
                            scriptFileName = BuildScriptForScreen1Calibration(app.ExecutablePaths [i], CommandLineArguments [i]);
                        }
                        else
                        {
                            using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
                            {
                                scriptFileName = BuildScriptForScreen1Calibration(app.ExecutablePaths [i], CommandLineArguments [i]);
                            }
                        }
                        starter = new ProcessStarter(scriptFileName);
                        starter.CommandLineArguments = string.Empty;
                    }
                    else
                    {
                        starter = new ProcessStarter(app.ExecutablePaths [i]);
                        starter.CommandLineArguments = CommandLineArguments [i];
                    }
                    starter.UserName = userName;
                    starter.Password = password;
                    starter.WorkingDirectory = this.WorkingDirectory;

                    Trace.WriteLine(string.Format("Starting app '{0}'/{1} as user {2}, pass {3}", app.ExecutablePaths[i], app.AppID,
                        userName == null ? "not given" : userName, password == null ? "not given" : "defined"));
                    Process process = starter.OpenUI();
                    // With several executable paths, each process replaces the previous entry, so
                    // only the last one stays tracked.
                    processes [app.AppID] = process;
                    process.EnableRaisingEvents = true;

                    // WaitForExit apps get their exit handling from the finally block instead of
                    // this subscription.
                    if (!app.WaitForExit)
                        process.Exited += ProcessExited;

                    ApplicationHandler startEvent = ApplicationStarted;
                    if (startEvent != null)
                        startEvent(this, app.AppID);

                    if (!app.DontReposition)
                        ConfigureAppWindow(process, app.FullScreen);
                    
                    while (app.WaitForExit && !process.HasExited)
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Also runs when starting throws, so a WaitForExit app still reaches its post
                // hook; exceptions from ApplicationExited handlers are ignored.
                if (app.WaitForExit)
                {
                    if (postProcessing.ContainsKey(app.AppID))
                        postProcessing [app.AppID] ();

                    try
                    {
                        ApplicationHandler handler = ApplicationExited;
                        if (handler != null)
                            handler(this, app.AppID);
                    }
                    catch (Exception) { }

                    processes.Remove(app.AppID);
                }
            }
        }

        /// <summary>
        /// Moves the app's main window to the top of the z-order without moving or resizing it; an
        /// unknown id throws ArgumentException.
        /// </summary>
        public void Activate(string appID)
        {
            if (!processes.ContainsKey(appID))
                throw new ArgumentException("Application does not exist", "appID");

            Windows.SetWindowPos(processes[appID].MainWindowHandle, Windows.HWND_TOP, 0, 0, 0, 0, Windows.SWP_NOMOVE | Windows.SWP_NOSIZE);
        }

        /// <summary>
        /// Maximizes the chosen app's window and hides the windows of every other tracked app.
        /// </summary>
        public void SwitchTo(string appID)
        {
            if (!processes.ContainsKey(appID))
                throw new ArgumentException("Application does not exist", "appID");

            Windows.ShowWindow(processes[appID].MainWindowHandle, SW_SHOWMAXIMIZED);
            foreach (var app in processes)
            {
                if (app.Key == appID)
                    continue;
                Windows.ShowWindow(app.Value.MainWindowHandle, Windows.SW_HIDE);
            }
        }

        /// <summary>
        /// Asks the app to close through its main window, repeating the request every half second
        /// for up to five seconds, and kills it if it is still running. ProcessExited is detached
        /// first, so only this method runs the post hook and removal. ApplicationKilled is raised
        /// whether the app closed or was killed.
        /// </summary>
        public void CloseApp(string appID)
        {
            if (!processes.ContainsKey(appID))
                throw new ArgumentException("Application does not exist", "appID");

            var process = processes[appID];
            process.Exited -= ProcessExited;

            DateTime start = DateTime.Now;
            var closing = process.CloseMainWindow();
            while (!process.HasExited && DateTime.Now - start < TimeSpan.FromSeconds(5))
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                // Once CloseMainWindow returns false, the loop stops asking and only waits for the
                // timeout.
                if (closing)
                    closing = process.CloseMainWindow();
            }

            if (!process.HasExited)
            {
                Trace.WriteLine(string.Format("'{0}' failed to close - killing process", appID, process.Id));
                process.Kill();
            }
            if (postProcessing.ContainsKey(appID))
                postProcessing [appID] ();
            processes.Remove(appID);

            ApplicationHandler killEvent = ApplicationKilled;
            if (killEvent != null)
                killEvent(this, appID);
        }

        /// <summary>
        /// Writes two batch files next to the utility and returns the path of the outer one. Both
        /// switch to the utility's drive and folder; the inner one runs the utility with its
        /// arguments, and the outer one starts the inner one minimised in a new window, then exits.
        /// For D:\Tools\cal.exe, the first lines are D:, cd \ and cd D:\Tools. The path needs a
        /// drive-letter root, since the first two characters of the root become the drive command.
        /// </summary>
        private string BuildScriptForScreen1Calibration(string utilityExe, string utilityArguments)
        {
            string innerScriptFileNamePath = Path.Combine(Path.GetDirectoryName(utilityExe), Settings.App.InnerScreen1CalibrationScript);
            var innerScript = new StreamWriter(File.Open(innerScriptFileNamePath, FileMode.Create));
            innerScript.WriteLine(Path.GetPathRoot(utilityExe).Substring(0, 2));
            innerScript.WriteLine("cd \\");
            innerScript.Write("cd ");
            innerScript.WriteLine(Path.GetDirectoryName(utilityExe));
            innerScript.Write(Path.GetFileName(utilityExe));
            innerScript.Write(" ");
            innerScript.WriteLine(utilityArguments);
            innerScript.WriteLine("exit");
            innerScript.Close();

            string outerScriptFileNamePath = Path.Combine(Path.GetDirectoryName(utilityExe), Settings.App.OuterScreen1CalibrationScript);
            var outerScript = new StreamWriter(File.Open(outerScriptFileNamePath, FileMode.Create));
            outerScript.WriteLine(Path.GetPathRoot(utilityExe).Substring(0, 2));
            outerScript.WriteLine("cd \\");
            outerScript.Write("cd ");
            outerScript.WriteLine(Path.GetDirectoryName(utilityExe));
            outerScript.Write("start \"\" /min ");
            outerScript.WriteLine(Settings.App.InnerScreen1CalibrationScript);
            outerScript.WriteLine("exit");
            outerScript.Close();

            return outerScriptFileNamePath;
        }

        /// <summary>
        /// Handles the exit of apps launched without WaitForExit: it finds the AppID by process
        /// reference, runs the post hook, raises ApplicationExited while ignoring handler
        /// exceptions, and removes the entry. A process that is no longer in the table is ignored.
        /// </summary>
        private void ProcessExited(object sender, EventArgs args)
        {
            Process process = (Process)sender;
            process.Exited -= ProcessExited;

            string exitedApp = null;

            foreach (var app in processes)
            {
                if (app.Value == process)
                {
                    exitedApp = app.Key;
                    break;
                }
            }

            if (exitedApp == null)
                return;

            if (postProcessing.ContainsKey(exitedApp))
                postProcessing [exitedApp] ();
            try
            {
                var handler = ApplicationExited;
                if (handler != null)
                    handler(this, exitedApp);
            }
            catch (Exception) { }
            processes.Remove(exitedApp);
        }

        /// <summary>
        /// Windowed apps keep their own size and are moved 50 pixels right of and below the launch
        /// screen's top-left corner. Full-screen apps lose their frame and caption and are sized to
        /// the screen's bounds, with SWP_FRAMECHANGED making the style change take effect. Nothing
        /// is done if the process has already exited.
        /// </summary>
        private void ConfigureAppWindow(Process process, bool fullScreen)
        {
            if (process.HasExited)
                return;
            IntPtr windowHandle = process.MainWindowHandle;
            Trace.WriteLine(string.Format("Moving window to screen {0} - pos {1},{2}, size {3}x{4}",
                launchScreen.DeviceName, launchScreen.Bounds.Left, launchScreen.Bounds.Top, launchScreen.Bounds.Width, launchScreen.Bounds.Height));

            if (!fullScreen)
            {
                Windows.SetWindowPos(windowHandle, Windows.HWND_TOP, launchScreen.Bounds.Left + 50, launchScreen.Bounds.Top + 50, 0, 0,
                        SWP_SHOWWINDOW | Windows.SWP_NOSIZE);
            }
            else
            {
                uint lStyle = Windows.GetWindowLong(windowHandle, Windows.GWL_STYLE);
                lStyle &= ~WS_OVERLAPPEDWINDOW;
                Windows.SetWindowLong(windowHandle, Windows.GWL_STYLE, lStyle);

                Windows.SetWindowPos(windowHandle, Windows.HWND_TOP, launchScreen.Bounds.Left, launchScreen.Bounds.Top, launchScreen.Bounds.Width, launchScreen.Bounds.Height,
                        SWP_FRAMECHANGED | SWP_SHOWWINDOW);
            }
        }

        /// <summary>
        /// Renames the hidden file to its visible name, impersonating the admin account unless the
        /// current user already is that account. Always returns 0; exceptions other than
        /// FileNotFoundException reach LaunchAs before anything is started.
        /// </summary>
        private int Screen2CalibrationPreProcessing()
        {
            bool isAdminUser = string.Compare(Environment.UserName, Settings.App.AdminUser, true) == 0;
            try {
                if (!isAdminUser)
                    using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
                    {
                        new FileInfo(fileNameWhenHidden).MoveTo(fileNameWhenVisible);
                    }
                else
                    new FileInfo(fileNameWhenHidden).MoveTo(fileNameWhenVisible);
            }
            catch (FileNotFoundException)
            {
                // Calling excutable has changed (no longer contains sensor driver), so don't blank hardware buttons
                preProcessing.Remove(Settings.App.Screen2CalibrationAppID);
                // Dropping the post hook as well keeps it from renaming back a file this hook
                // never moved, and later launches skip both hooks.
                postProcessing.Remove(Settings.App.Screen2CalibrationAppID);
            }

            return 0;
        }

        /// <summary>
        /// Reverses the pre-processing rename under the same impersonation rule; its exceptions are
        /// not caught here and reach CloseApp, ProcessExited or the LaunchAs finally block.
        /// </summary>
        private int Screen2CalibrationPostProcessing()
        {
            bool isAdminUser = string.Compare(Environment.UserName, Settings.App.AdminUser, true) == 0;
            if (!isAdminUser)
                using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
                {
                    new FileInfo(fileNameWhenVisible).MoveTo(fileNameWhenHidden);
                }
            else
                new FileInfo(fileNameWhenVisible).MoveTo(fileNameWhenHidden);
            return 0;
        }
        #endregion
    }
}
