/*
 * Runs the full-screen USB window that appears when removable drives are found, letting the
 * operator archive logs, export and import configuration, open a file manager and eject drives.
 * AddDrive records each drive it is given, selects the first accepted one and starts a poll that
 * drops removed drives; until a drive is accepted, a 10-second timer warns and closes the window.
 * Archiving runs on a thread-pool thread: it scans configured folders, sorts files into three zips
 * in a timestamped staging folder, then moves them to the USB drive. The shared stop flag and
 * allErrors list link that worker to the cancel button and the final report. Import manifests are
 * found per drive on a pool thread and cached by drive name, and canEject doubles as the busy flag
 * that the bound Can* properties follow.
 */
namespace Lorlerix.LD6
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ionic.Zip;
    using Lorlerix.API.Logging;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Device.HostViews;
    using Lorlerix.Device.TTP;
    using Lorlerix.Device.TTP.Code;
    using Lorlerix.LD6.Infrastructure;
    using Lorlerix.LD6.StateMachine;
    using Lorlerix.Utils;
    using Lorlerix.Utils.Win32;

    public partial class USBWindow : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Folder under the USB drive root where configuration exports are written and where
        /// DiscoverImportManifests looks for manifest folders and .zip files to import.
        /// </summary>
        private const string cImportExports = "LD6ImportExport";

        /// <summary>
        /// Names held in skipDirs; ScanTree compares each subfolder's last path segment to them
        /// ignoring case and does not descend into a match.
        /// </summary>
        private const string cStaging = "staging";

        private const string cVerify = "VQC";

        /// <summary>
        /// Folder under the USB drive root that receives each archive run's timestamped subfolder.
        /// </summary>
        private const string cArchives = "LD6Archives";

        /// <summary>
        /// Cancel button text: "Eject all" while idle, "Cancel action" while an archive runs; the
        /// CanEject setter swaps them.
        /// </summary>
        private const string cEject = "Eject all";

        private const string cCancel = "Cancel action";

        /// <summary>
        /// Source folder for ExportDravonixConfiguration; every file directly in it is added to an
        /// export manifest.
        /// </summary>
        private const string cDravonixConfig = @"c:\Documents and Settings\All Users\Application Data\Lorlerix\Dravonix";

        /// <summary>
        /// QC configuration root read by ExportQCConfiguration: Verify.xml at the top and one
        /// subfolder per station under Config.
        /// </summary>
        private const string cQCConfigBase = @"d:\Lorlerix\VQC";

        /// <summary>
        /// App id used to launch the file manager, to close it before ejecting, and to recognise it
        /// in Launcher_ApplicationStarted.
        /// </summary>
        private const string fileManagerAppId = "FileManager";

        /// <summary>
        /// ProcessFile and SaveZip stop the archive once allErrors holds more than this many
        /// entries, that is, on the sixth error.
        /// </summary>
        private const int cMaxErrorCount = 5;

        private List<string> skipDirs = new List<string>();

        /// <summary>
        /// Accepted drives in arrival order; SelectDrive and MoveToNextDrive pick SourceDrive from
        /// this list by index.
        /// </summary>
        private List<string> drives = new List<string>();

        /// <summary>
        /// Drives that IsWritable rejected; they are ejected along with the others but are never
        /// selected.
        /// </summary>
        private List<string> nonWritable = new List<string>();

        /// <summary>
        /// Staging folder for the current archive run, set by PrepareToArchive and deleted at the
        /// end of DoArchive.
        /// </summary>
        private string archiveDir;

        /// <summary>
        /// Three zips are built per run: .alf files go to logsZip, .evt files to eventsZip, and all
        /// other non-binary files to configZip.
        /// </summary>
        private ZipFile logsZip;

        private ZipFile eventsZip;

        private ZipFile configZip;

        /// <summary>
        /// Root folders that ScanTree walks during an archive; PrepareToArchive rebuilds the list
        /// for each run.
        /// </summary>
        private List<string> ld6Locations = new List<string>();

        /// <summary>
        /// Errors gathered by the archive worker, import, export and drive polling, shared between
        /// the UI thread and pool threads; SignalUSBOperationEnd logs all of them and shows the
        /// first.
        /// </summary>
        private List<Exception> allErrors = new List<Exception>();

        /// <summary>
        /// Cancel flag, set by the cancel button, by the error cap or by removal of the source
        /// drive; the archive worker checks it between files, folders and zips, and the zip
        /// progress handler copies it into e.Cancel.
        /// </summary>
        private bool stop = false;

        /// <summary>
        /// System-wide named mutex, also taken by the event logger; held while each .evt file is
        /// added to the events zip.
        /// </summary>
        private Mutex eventLogLock;

        /// <summary>
        /// True while no archive is running; backs CanEject and, through it, CanImport and
        /// CanManageFiles.
        /// </summary>
        private bool canEject = true;

        private DriveDetector detector;

        /// <summary>
        /// Running software version; compared with manifest versions during discovery and formatted
        /// into exported manifests.
        /// </summary>
        private System.Version currentVersion = null;

        private string unitID;

        /// <summary>
        /// Import manifests per drive name, so returning to a drive reuses its list instead of
        /// scanning the drive again.
        /// </summary>
        private Dictionary<string, List<Manifest>> manifestSets = new Dictionary<string, List<Manifest>>();

        /// <summary>
        /// List for the current SourceDrive. It is the same object stored in manifestSets, so
        /// DiscoverImportManifests fills the cached entry by adding to it.
        /// </summary>
        private List<Manifest> importManifests = new List<Manifest>();

        // Filenames that can be imported or exported and the descriptions that go with them
        private static Dictionary<string, string> exportable = new Dictionary<string, string>();

        private static Dictionary<string, string> importable = new Dictionary<string, string>();

        private static List<string> encrypted = new List<string>();

        /// <summary>
        /// Time of day of the last progress label update, used to refresh the label at least every
        /// 15 seconds during a zip save.
        /// </summary>
        private TimeSpan zipProgressTimeLastUpdate;

        static USBWindow()
        {
            importable["stations.dat"] = "Stations database";
            importable["externalapps.xml"] = "External Applications";
            importable["alerthints.xml"] = "Alerts Hints";

            exportable["stations.dat"] = importable["stations.dat"];
        }

        public USBWindow(Lorlerix.Utils.Win32.DriveDetector detector, System.Version ld6Version, string unitID)
            : this(detector, LD6Screens.LD6, unitID)
        {
            if (ld6Version != null)
            {
                this.currentVersion = ld6Version;
            }
            else
            {
                this.currentVersion = new System.Version(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// unitID falls back to "unknown" when null or empty; it becomes the Name of exported
        /// manifests.
        /// </summary>
        public USBWindow(DriveDetector detector, System.Windows.Forms.Screen screen, string unitID)
        {
            this.detector = detector;
            this.unitID = string.IsNullOrEmpty(unitID) ? "unknown" : unitID;
            this.InitializeComponent();

            this.skipDirs.Add(cStaging);
            this.skipDirs.Add(cVerify);

            // When this marker file exists, the window opens as a normal 640x480 window; otherwise
            // it is borderless and maximised on the given screen.
            bool local = System.IO.File.Exists(@"c:\Lorlerix.UnlikelyToBeGuessed");

            this.Left = screen.Bounds.Left;
            this.Top = screen.Bounds.Top;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            
            if (local)
            {
                this.Width = 640;
                this.Height = 480;
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowStyle = WindowStyle.None;
                this.Margin = new System.Windows.Thickness(0);
                this.Padding = new System.Windows.Thickness(0);
                this.WindowState = WindowState.Maximized;
            }

            // If no drive is accepted within 10 seconds, IssueWritableDiskWarning warns and closes
            // the window; AddDrive removes this timer when the first drive is accepted.
            IXMETRA.Timer.UI.SetToFireAfter(this.IssueWritableDiskWarning, TimeSpan.FromSeconds(10));

            // The mutex name is made global so that it matches across sessions: a setting of
            // "EvtLock" becomes "Global\EvtLock", and a name that already starts with "global\" in
            // any case is used unchanged.
            if (!string.IsNullOrEmpty(Lorlerix.LD6.Infrastructure.Settings.App.EventLoggerSystemLock))
            {
                if (Lorlerix.LD6.Infrastructure.Settings.App.EventLoggerSystemLock.ToLower().StartsWith("global\\"))
                {
                    this.eventLogLock = new Mutex(false, Lorlerix.LD6.Infrastructure.Settings.App.EventLoggerSystemLock);
                }
                else
                {
                    this.eventLogLock = new Mutex(false, "Global\\" + Lorlerix.LD6.Infrastructure.Settings.App.EventLoggerSystemLock);
                }
            }

            this.Closing += new CancelEventHandler(USBWindow_Closing);
        }

        /// <summary>
        /// Undoes the launcher subscription made by manageFilesButton_Click and removes both
        /// timers, so neither fires on a closed window.
        /// </summary>
        void USBWindow_Closing(object sender, CancelEventArgs e)
        {
            LD6.Instance.Launcher.ApplicationStarted -= new AppLauncher.ApplicationHandler(this.Launcher_ApplicationStarted);
            IXMETRA.Timer.UI.Remove(this.IssueWritableDiskWarning);
            IXMETRA.Timer.UI.Remove(this.CheckDeviceStillInserted);
        }

        /// <summary>
        /// Adding a drive that is already known, writable or not, is ignored. Only the drives list
        /// counts. When it reaches 1, the first drive is selected, the panel is enabled, the
        /// no-drive warning is cancelled, the removal poll starts and the bindings are pointed at
        /// this window. A second or later drive only reveals the next-drive button.
        /// </summary>
        public void AddDrive(string drive)
        {
            if (this.drives.Contains(drive) || this.nonWritable.Contains(drive))
            {
                return;
            }

            bool writable = this.IsWritable(drive);

            if (writable)
            {
                this.drives.Add(drive);
            }
            else
            {
                this.nonWritable.Add(drive);
            }

            if (this.drives.Count == 1)
            {
                // First one
                this.SelectDrive(0);
                this.mainPanel.IsEnabled = true;
                
                IXMETRA.Timer.UI.Remove(this.IssueWritableDiskWarning);
                IXMETRA.Timer.UI.AddRepeat(10000, 1000, this.CheckDeviceStillInserted);
                // Set only here, so the Can* and InQCMode bindings start resolving once a drive
                // has been selected.
                this.DataContext = this;
            }
            else if (this.drives.Count > 1)
            {
                this.nextDriveButton.Visibility = Visibility.Visible;
            }
        }

        private void setupButtons()
        {
        }

        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            this.DragMove();
        }

        public List<string> Drives
        {
            get
            {
                return this.drives;
            }
        }

        /// <summary>
        /// Import needs an idle window and at least one manifest discovered on the current drive.
        /// </summary>
        public bool CanImport
        {
            get
            {
                return this.canEject && this.importManifests.Count > 0;
            }
        }

        public bool CanEject
        {
            get
            {
                return this.canEject;
            }

            // canEject is also the busy flag. The labels swap between idle and archiving text, and
            // CanImport and CanManageFiles are raised as well because both derive from it.
            set
            {
                this.canEject = value;
                this.archiveLabel.Content = this.canEject ? "Archive Log Files" : "Archiving...\n";
                this.cancelLabel.Content = this.canEject ? cEject : cCancel;
                this.RaisePropertyChanged("CanEject");
                this.RaisePropertyChanged("CanImport");
                this.RaisePropertyChanged("CanManageFiles");
            }
        }

        /// <summary>
        /// Controls bound to this property are shown only in QC mode.
        /// </summary>
        public Visibility InQCMode
        {
            get
            {
                if (Settings.App.Mode != LD6Mode.QC)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// File management is offered only in QC mode and only while no archive is running.
        /// </summary>
        public bool CanManageFiles
        {
            get
            {
                return Settings.App.Mode == LD6Mode.QC && this.CanEject;
            }
        }

        /// <summary>
        /// Matches on the first character only and upper-cases the DriveInfo name but not
        /// driveName. So "E:" finds "E:\" or "e:\", while "e:" matches nothing. Returns null when
        /// no drive letter matches.
        /// </summary>
        public System.IO.DriveInfo GetDriveInfo(string driveName)
        {
            // drives in System.IO.DriveInfo.GetDrives() have trailing back-slashes and in mixed case, hence the foreach/if/return nature of this method
            foreach (System.IO.DriveInfo di in System.IO.DriveInfo.GetDrives())
            {
                if (di.Name.ToUpper()[0] == driveName[0])
                {
                    return di;
                }
            }

            return null;
        }

        /// <summary>
        /// The one button has two roles: while idle it ejects every drive and closes the window;
        /// while an archive runs it only sets stop so the worker ends early.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CanEject)
            {
                bool retry = true;

                var eject_failed_string = "The system may not have been able to eject the USB drive safely. Retry?";

                // When the process already runs as the admin user, no impersonator is created; a
                // null resource in a using statement is allowed and is skipped on dispose.
                bool impersonator = string.Compare(Environment.UserName, Settings.App.AdminUser, true) == 0;
                using (Impersonator imp = impersonator ? null : new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
                {
                    try
                    {
                        // Trying to eject the drive while the FM app is running will fail as it has open handles on the drive that it's operating on.
                        closeApps();

                        bool atleastOneDriveEjected = false;

                        // Writable and non-writable drives are all tried on each pass. The loop
                        // ends as soon as any one drive ejects, or when the user declines the
                        // retry dialog; a dialog closed without an answer counts as no.
                        do
                        {
                            List<string> all = new List<string>(this.drives);
                            all.AddRange(nonWritable);

                            foreach (string driveName in all)
                            {
                                try
                                {
                                    if (detector.EjectDrive(driveName))
                                    {
                                        atleastOneDriveEjected = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.TheEventLog.ReportEvent("System", "Error ejecting drive", ex.ToString(), EventType.Error);
                                    if (detector.EjectError != null)
                                    {
                                        EventLogger.TheEventLog.ReportEvent("System", "Error ejecting drive", detector.EjectError.ToString(), EventType.Error);
                                        // The error text is appended to the retry message, so the
                                        // message grows with each failing pass.
                                        eject_failed_string += Environment.NewLine + Environment.NewLine + detector.EjectError.ToString();
                                    }
                                }
                            }

                            if (atleastOneDriveEjected == false)
                            {
                                var failedDialog = new DialogPage("Unable to eject drive", eject_failed_string, true);
                                retry = failedDialog.ShowDialog() ?? false;
                            }
                            else
                            {
                                retry = false;
                            }
                        }
                        while (retry);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.TheEventLog.ReportEvent("System", "Error ejecting drive", ex.ToString(), EventType.LDC);
                    }
                }

                // The window closes after the eject attempts whether or not any of them succeeded.
                this.Close();
            }
            else
            {
                this.cancelLabel.Content = "Cancelling...";
                // Only requests the stop; CanEject stays false until the worker finishes and
                // SignalUSBOperationEnd resets it.
                this.stop = true;
                EventLogger.TheEventLog.ReportEvent("System", "Archive To USB", "Archive cancelled", EventType.Error);
            }
        }

        /// <summary>
        /// An ArgumentException from CloseApp is swallowed so that the eject can still go ahead.
        /// </summary>
        private static void closeApps()
        {
            AppLauncher l = LD6.Instance.Launcher;
            if (l != null)
            {
                try
                {
                    l.CloseApp(fileManagerAppId);
                }
                catch (System.ArgumentException) 
                {
                }
            }
        }

        /// <summary>
        /// CanEject goes false before the worker starts, which disables import, file management and
        /// eject while it runs. The stop flag is reset from any earlier cancel, and DoArchive then
        /// runs on a thread-pool thread.
        /// </summary>
        private void ArchiveButton_Click(object sender, RoutedEventArgs e)
        {
            this.CanEject = false;

            this.stop = false;

            EventReport er = new EventReport("Archive to USB", EventType.Error, "System", "Archive started");
            EventLogger.TheEventLog.Add(er);

            ThreadPool.QueueUserWorkItem(this.DoArchive);
        }

        /// <summary>
        /// Called from worker threads and from the UI thread. Dispatcher.Invoke is synchronous, so
        /// a worker waits here until the error dialog is dismissed. On the UI thread the result
        /// line is logged, then one entry per error, the first error is shown, and the window
        /// returns to idle.
        /// </summary>
        private void SignalUSBOperationEnd(string operation, string result)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new USBOperationHandler(this.SignalUSBOperationEnd), operation, result);
            }
            else
            {
                EventReport er = new EventReport(operation, EventType.Error, "System", result);
                EventLogger.TheEventLog.Add(er);

                foreach (Exception e in allErrors)
                {
                    er = new EventReport(operation + " exceptions", EventType.LDC, "System", e.Message);
                    EventLogger.TheEventLog.Add(er);
                }

                if (this.allErrors.Count > 0)
                {
                    // When the error cap was hit, allErrors[0] is the "Too many errors
                    // encountered" entry, because that entry is inserted at the front.
                    new DialogPage(operation + " failed", "An error occurred:\r\n\r\n" + this.allErrors[0].Message + "\r\n\r\nCheck logs for full details", true) { Topmost = true, ShowingError = true, NoVisibility = Visibility.Hidden, YesLabel = "OK" }.ShowDialog();
                }

                this.CanEject = true;
            }
        }

        public string SourceDrive
        {
            get;
            set;
        }

        public string ArchiveDir
        {
            get
            {
                return this.archiveDir;
            }
        }

        /// <summary>
        /// Besides setting the title, this loads the cached import manifests for the newly selected
        /// drive, or starts discovering them.
        /// </summary>
        private void SelectDrive(int newDrive)
        {
            this.SourceDrive = this.drives[newDrive];
            this.Title = this.SourceDrive + " Drive Detected";
            this.LoadImportManifests();
        }

        /// <summary>
        /// Runs on a pool thread and keeps this order: create the staging folder and zips, scan
        /// files into the zips, write the zips, then move them to the USB drive. Exceptions are
        /// recorded in allErrors instead of escaping, and the outcome is reported through
        /// SignalUSBOperationEnd.
        /// </summary>
        private void DoArchive(object contextNotUsed)
        {
            try
            {
                this.PrepareToArchive();

                this.ArchiveFiles();

                this.SaveZips();

                // Archiving user should still be able to delete (via file manager)
                // previous archive folders that were created by AdminUser.
                // Therefore use AdminUser credentials when creating new ones.
                using (Impersonator imp = new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
                {
                    this.CopyArchive();
                }
            }
            catch (Exception e)
            {
                this.allErrors.Add(e);
            }
            finally
            {
                // The staging folder is deleted whether or not the copy to the USB drive worked.
                if (Directory.Exists(this.archiveDir))
                {
                    Directory.Delete(this.archiveDir, true);
                }
            }

            this.SignalUSBOperationEnd("Archive to USB", "Archive complete");
        }

        private void PrepareToArchive()
        {
            // The folder name is the UTC start time with hyphens in place of colons, which Windows
            // paths do not allow; for example, 13:05:09 becomes 13-05-09.
            this.archiveDir = System.IO.Path.Combine(@"d:\Lorlerix\staging", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH-mm-ss"));

            Directory.CreateDirectory(archiveDir);

            this.logsZip = new ZipFile(System.IO.Path.Combine(archiveDir, "logs.zip"));
            this.eventsZip = new ZipFile(System.IO.Path.Combine(archiveDir, "events.zip"));
            this.configZip = new ZipFile(System.IO.Path.Combine(archiveDir, "config.zip"));

            this.ld6Locations = new List<string>();
            // LD6ConfigPath is always scanned. AppPath is added unless it equals MMIConfigPath,
            // ignoring case.
            this.ld6Locations.Add(DeviceManager.Instance.LD6ConfigPath);

            if (string.Compare(DeviceManager.Instance.AppPath, DeviceManager.Instance.MMIConfigPath, true) != 0)
            {
                this.ld6Locations.Add(DeviceManager.Instance.AppPath);
            }

            // A fresh list for each run, so errors from an earlier operation are not reported
            // again.
            this.allErrors = new List<Exception>();
        }

        private void ArchiveFiles()
        {
            foreach (var location in ld6Locations)
            {
                // A cancel between roots skips the remaining roots.
                if (stop) return;
                this.ScanTree(location);
            }
        }

        private void SaveZips()
        {
            EventHandler<SaveProgressEventArgs> progressHandler = this.zip_ArchiveFilesProgress;
            
            // Saved in the order config, logs, events. SaveZip returns at once after a stop, so a
            // cancel during one save leaves the later zips unwritten.
            SaveZip(this.configZip, "config", progressHandler);
            SaveZip(this.logsZip, "logs", progressHandler);
            SaveZip(this.eventsZip, "events", progressHandler);
        }

        private void CopyArchive()
        {
            // For SourceDrive "E:" this gives E:\LD6Archives\ followed by the staging folder's
            // timestamp name; the folder is created before the files are moved into it.
            string archiveTarget = Path.Combine(SourceDrive + "\\" + cArchives, Path.GetFileName(this.archiveDir));
            Directory.CreateDirectory(archiveTarget);
            foreach (string archive in Directory.GetFiles(this.archiveDir))
            {
                File.Move(archive, Path.Combine(archiveTarget, Path.GetFileName(archive)));
            }
        }

        private void ArchiveApp(string appName, params string[] locations)
        {
            AssemblyManifest manifest = new AssemblyManifest(appName);
            foreach (var location in locations)
            {
                manifest.TakeSnapshot(location);
            }

            List<Exception> errors = new List<Exception>(manifest.Errors);
            try
            {
                manifest.Summary.Save(File.OpenWrite(Path.Combine(this.archiveDir, appName + " manifest.xml")));
            }
            catch (Exception e)
            {
                errors.Add(e);
            }
        }

        /// <summary>
        /// Handles a folder's files before its subfolders, depth first. An exception is caught at
        /// the level where it occurs, so an unreadable folder loses only its own remaining contents
        /// and the parent carries on with its next subfolder.
        /// </summary>
        private void ScanTree(string rootDirectory)
        {
            try
            {
                // Iterate over all files in the current directory
                foreach (string f in Directory.GetFiles(rootDirectory))
                {
                    if (this.stop)
                    {
                        return;
                    }

                    FileInfo fi = new FileInfo(f);

                    this.ProcessFile(fi, rootDirectory);
                }

                // Get all of the sub directories in the current directory
                foreach (string dir in Directory.GetDirectories(rootDirectory))
                {
                    if (this.stop)
                    {
                        return;
                    }

                    if (!this.skipDirectory(dir))
                    {
                        // GetDirectories returns full paths, so Path.Combine here yields dir
                        // unchanged.
                        this.ScanTree(Path.Combine(rootDirectory, dir));
                    }
                }
            }
            catch (Exception e)
            {
                this.allErrors.Add(e);
                if (this.stop)
                {
                    return;
                }
            }
        }

        private bool skipDirectory(string subdir)
        {
            foreach (string skip in this.skipDirs)
            {
                if (string.Compare(Path.GetFileName(subdir), skip, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Routes each file by its lower-cased extension. The mutex is released on the normal path;
        /// holdingMutex lets finally release it if ArchiveFile throws while it is held.
        /// </summary>
        private void ProcessFile(FileInfo file, string rootDirectory)
        {
            bool holdingMutex = false;

            try
            {
                // Get current file extension
                string fileExt = Path.GetExtension(file.Name).ToLower();
                switch (fileExt)
                {
                    case ".alf":
                        this.ArchiveFile(file, this.logsZip);
                        break;
                    case ".evt":
                        if (eventLogLock != null)
                        {
                            holdingMutex = true;
                            eventLogLock.WaitOne();
                        }

                        this.ArchiveFile(file, this.eventsZip);

                        if (eventLogLock != null)
                        {
                            eventLogLock.ReleaseMutex();
                            holdingMutex = false;
                        }

                        break;
                    // Don't want these inspected
                    case ".exe":
                    case ".dll":
                    case ".ico":
                    case ".manifest":
                    case ".store":
                    case ".pdb":
                    case ".ilk":
                        break;
                    default:
                        this.ArchiveFile(file, this.configZip);
                        break;
                }
            }
            catch (Exception e)
            {
                this.allErrors.Add(e);
            }
            finally
            {
                // The cap is checked after every file. The sixth error puts a "Too many errors
                // encountered" IOException at index 0 and stops the scan.
                if (this.allErrors.Count > cMaxErrorCount)
                {
                    this.allErrors.Insert(0, new IOException("Too many errors encountered"));
                    this.stop = true;
                }

                if (holdingMutex && eventLogLock != null)
                {
                    eventLogLock.ReleaseMutex();
                }
            }
        }

        private void ArchiveFile(FileInfo file, ZipFile zip)
        {
            // Builds the folder inside the zip from the source path, so "d:\Lorlerix\logs" is
            // stored as "d_DRIVE\Lorlerix\logs", and a leading "\\" becomes "UNC_".
            string directory = file.DirectoryName.Replace(":", "_DRIVE");
            directory = directory.Replace("\\\\", "UNC_");

            // The second argument is the folder inside the zip, so each entry keeps its file name
            // under a folder that mirrors the source location.
            zip.AddFile(file.FullName, directory);
        }

        private void SaveZip(ZipFile zip, string zipName, EventHandler<SaveProgressEventArgs> progressHandler)
        {
            // After a cancel or the error cap, this zip is not written at all.
            if (this.stop)
            {
                return;
            }

            // AsNecessary switches to Zip64 only when the size or the entry count exceeds the
            // limits of the classic zip format.
            zip.UseZip64WhenSaving = Zip64Option.AsNecessary;

            // Writes to the path given when the ZipFile was created in PrepareToArchive, inside
            // the staging folder.
            FileStream stream = File.Create(zip.Name);
            try
            {
                // A value of -1 turns off DotNetZip's parallel deflate, so each entry is
                // compressed on this one thread.
                zip.ParallelDeflateThreshold = -1;

                if (progressHandler != null)
                {
                    zip.SaveProgress += progressHandler;
                }

                // Resets the throttle clock so that the first timed label update comes 15 seconds
                // into this save.
                this.zipProgressTimeLastUpdate = IXMETRA.Timer.Now.TimeOfDay;
                zip.Save(stream);
            }
            catch (Exception e)
            {
                // The failure is wrapped with the zip's name and counts toward the same six-error
                // cap as ProcessFile.
                this.allErrors.Add(new Exception("Exception creating " + zipName + " zip: " + e.Message, e.InnerException));
                if (this.allErrors.Count > cMaxErrorCount)
                {
                    this.allErrors.Insert(0, new IOException("Too many errors encountered"));
                    this.stop = true;
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                if (progressHandler != null)
                {
                    // The handler is detached again so it does not stay attached to the zip after
                    // this save.
                    zip.SaveProgress -= progressHandler;
                }
            }
        }

        private bool IsEqual(string str1, string str2)
        {
            string[] strings = str1.Split('\\');
            for (int i = 0; i < strings.Length; i++)
            {
                if (!str2.Contains(strings[i]))
                {
                    return false;
                }
            }

            return true;
        }

        //=============================================================================================================
        // INotifyPropertyChanged implementation
        //=============================================================================================================

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void nextDriveButton_Click(object sender, RoutedEventArgs e)
        {
            // Cycles SourceDrive through the accepted drives and loads that drive's import
            // manifests.
            this.MoveToNextDrive();
        }

        /// <summary>
        /// An exception from ImportWindow counts as a finished operation, so SignalUSBOperationEnd
        /// reports it. A cancelled or closed dialog reports nothing.
        /// </summary>
        private void importConfigButton_Click(object sender, RoutedEventArgs e)
        {
            this.allErrors.Clear();

            ImportWindow iw = new ImportWindow(this.importManifests);
            bool result = false;
            try
            {
                result = iw.ShowDialog() ?? false;
            }
            catch (Exception ex)
            {
                result = true;
                this.allErrors.Add(ex);
            }

            if (result)
            {
                this.SignalUSBOperationEnd("Configuration Import", "Imported manifest " + iw.Manifest.Version);
            }
        }

        /// <summary>
        /// Turns on backup script generation, builds a manifest of user-editable, QC and Dravonix
        /// files, and writes it to a timestamped folder on the USB drive. Script generation is
        /// turned off in finally, and the result is reported even on failure.
        /// </summary>
        private void exportConfigButton_Click(object sender, RoutedEventArgs e)
        {
            this.allErrors.Clear();
            bool deleteScriptOnceCopied = false;

            try
            {
                LD6.Instance.AddinHost.RequestBackupConfigurationScriptGeneration(true);

                // Set only after the on-request returns, so the matching off-request in finally is
                // made only when the on-request succeeded.
                deleteScriptOnceCopied = true;

                Manifest manifest = new Manifest();
                manifest.Name = this.unitID;
                manifest.Date = DateTime.Now;

                manifest.Version = string.Format("{0}.{1:000}-{2:000}", currentVersion.Major, currentVersion.Minor, currentVersion.Revision);

                List<string> distinctDevices = new List<string>();

                // One description line for each module that has a device type, so two modules of
                // the same type give two lines.
                for (int modX = 0; modX < TTP.TheModules.Count; modX++)
                {
                    Module currModule = TTP.TheModules[modX];

                    if (currModule.DeviceType != DeviceType.null_device)
                    {
                        switch (currModule.DeviceType)
                        {
                            case DeviceType.LD:
                            case DeviceType.Topcon:
                                // The label is the display name of the first device host whose
                                // display name contains the searched text, or a fixed fallback
                                // label when there is none.
                                if (currModule.DeviceModel == DeviceModel.LD)
                                {
                                    IEnumerable<DeviceHostView> device = DeviceManager.Instance.DeviceLst.Where((dev) => dev.ModuleInfo.DisplayName.Contains("AsteRx"));
                                    string version = "Septentrio";
                                    if (device.Count() > 0)
                                    {
                                        version = device.ElementAt(0).ModuleInfo.DisplayName;
                                    }

                                    distinctDevices.Add("GNSS (" + version + ")");
                                }
                                else
                                {
                                    distinctDevices.Add("GNSS (Topcon)");
                                }

                                break;
                            case DeviceType.MF:
                                distinctDevices.Add("MF");
                                break;
                            default:
                                distinctDevices.Add(currModule.DeviceType.ToString());
                                break;
                        }
                    }
                }

                if (File.Exists(Settings.App.UserModifiableFiles))
                {
                    // Each line of the list names a file relative to d:\Lorlerix. Files that do not
                    // exist are skipped.
                    IEnumerable<string> fileList = File.ReadAllLines(Settings.App.UserModifiableFiles).Select(f => f.Trim());

                    foreach (string currentFile in fileList)
                    {
                        string currentFilePath = Path.Combine(@"d:\Lorlerix\", currentFile);

                        if (File.Exists(currentFilePath))
                        {
                            manifest.Entries.Add(new ManifestEntry(currentFile, currentFilePath, Path.GetFileName(currentFilePath), ManifestEntry.EntryType.FILE, false));
                        }
                    }
                }

                // QC station files are copied straight into <drive>\LD6ImportExport\VQC\Config,
                // outside the timestamped manifest folder. "Verify QC" is listed only when at
                // least one station folder exists.
                if (this.ExportQCConfiguration(manifest, Path.Combine(this.SourceDrive, cImportExports)))
                {
                    distinctDevices.Add("Verify QC");
                }

                // Dravonix is listed on every export that gets this far; a missing folder throws
                // before the name is added.
                this.ExportDravonixConfiguration(manifest);
                distinctDevices.Add("Dravonix");

                manifest.Description = string.Join("\r\n", distinctDevices.ToArray());

                string foldernameTimeStamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH-mm-ss");

                // For example E:\LD6ImportExport\ followed by the UTC timestamp, named the same
                // way as archive folders.
                string basePath = Path.Combine(this.SourceDrive, (cImportExports + "\\" + foldernameTimeStamp));

                Manifest.CreateManifest(manifest, basePath);

                DialogPage.OKOnly("Export Complete", "Configuration has been successfully exported").ShowDialog();
            }
            catch (Exception ex)
            {
                this.allErrors.Add(ex);
            }
            finally
            {
                if (deleteScriptOnceCopied)
                {
                    LD6.Instance.AddinHost.RequestBackupConfigurationScriptGeneration(false);
                }
            }

            // Called even after a failure, so the first error is shown; the logged result reads
            // "Export Complete" in both cases.
            this.SignalUSBOperationEnd("Configuration Export", "Export Complete");
            // Refreshes the import label and CanImport from the cached manifest list for this
            // drive.
            this.LoadImportManifests();
        }

        /// <summary>
        /// Creates the target folder even when no QC configuration exists. exportedSomething
        /// becomes true for any station folder, whether or not any of its files exist. For a
        /// station folder "North", the files North.aps, North.alm, North.t3m and North.ver are
        /// copied when present, overwriting earlier copies.
        /// </summary>
        private bool ExportQCConfiguration(Manifest manifest, string exportDir)
        {
            // If there are per station config folder then this will be set to true;
            bool exportedSomething = false;

            exportDir = Path.Combine(exportDir, @"VQC\Config");
            Directory.CreateDirectory(exportDir);

            if (Directory.Exists(cQCConfigBase))
            {
                string verify = Path.Combine(cQCConfigBase, "Verify.xml");
                if (File.Exists(verify))
                {
                    // Verify.xml goes into the manifest rather than into the VQC folder on the
                    // drive.
                    manifest.Entries.Add(new ManifestEntry(verify, "Verify.xml"));
                }

                string configDir = Path.Combine(cQCConfigBase, "Config");
                if (Directory.Exists(configDir))
                {
                    foreach (var currDir in Directory.GetDirectories(configDir))
                    {
                        exportedSomething = true;

                        string strStationName = Path.GetFileName(currDir);

                        var stationFile = Path.Combine(currDir, strStationName + ".aps");
                        if (File.Exists(stationFile))
                        {
                            File.Copy(stationFile, Path.Combine(exportDir, strStationName + ".aps"), true);
                        }

                        stationFile = Path.Combine(currDir, strStationName + ".alm");
                        if (File.Exists(stationFile))
                        {
                            File.Copy(stationFile, Path.Combine(exportDir, strStationName + ".alm"), true);
                        }

                        stationFile = Path.Combine(currDir, strStationName + ".t3m");
                        if (File.Exists(stationFile))
                        {
                            File.Copy(stationFile, Path.Combine(exportDir, strStationName + ".t3m"), true);
                        }

                        stationFile = Path.Combine(currDir, strStationName + ".ver");
                        if (File.Exists(stationFile))
                        {
                            File.Copy(stationFile, Path.Combine(exportDir, strStationName + ".ver"), true);
                        }
                    }
                }
            }

            return exportedSomething;
        }

        private void ExportDravonixConfiguration(Manifest manifest)
        {
            // Every file in the Dravonix folder is added to the manifest. A missing folder throws and
            // the whole export fails.
            foreach (string currFile in Directory.GetFiles(cDravonixConfig))
            {
                manifest.Entries.Add(new ManifestEntry(currFile, Path.GetFileName(currFile)));
            }
        }

        private void manageFilesButton_Click(object sender, RoutedEventArgs e)
        {
            // Subscribes so that this window comes back to the front when the file manager starts.
            // Does nothing when there is no launcher or no app with that id.
            AppLauncher l = LD6.Instance.Launcher;
            if (l != null)
            {
                LD6.Instance.Launcher.ApplicationStarted += new AppLauncher.ApplicationHandler(Launcher_ApplicationStarted);

                ExternalApp app = ExternalApps.App(fileManagerAppId);
                if (app != null)
                {
                    l.Launch(app);
                }
            }
        }

        private void Launcher_ApplicationStarted(AppLauncher launcher, string appID)
        {
            if (appID == USBWindow.fileManagerAppId)
            {
                this.Activate();
            }
        }

        /// <summary>
        /// Called on the saving thread. Copying stop into e.Cancel aborts Save after a cancel. Each
        /// update adds one dot to "Archiving...\n", which has 13 characters, until the text reaches
        /// 30 characters, that is, 17 dots; the next update starts over.
        /// </summary>
        private void zip_ArchiveFilesProgress(object sender, SaveProgressEventArgs e)
        {
            e.Cancel = this.stop;

            // Update the UI before each entry is written, or if it
            // hasn't already been updated recently (which can be slow)

            if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry || 
                (IXMETRA.Timer.Now.TimeOfDay - this.zipProgressTimeLastUpdate).TotalSeconds >= 15)
            {
                if (this.Dispatcher.Thread != Thread.CurrentThread)
                {
                    // Invoke re-runs this handler on the UI thread, where the same condition
                    // passes again and the label is updated.
                    this.Dispatcher.Invoke(new SaveProgressCallback(this.zip_ArchiveFilesProgress), sender, e);
                }
                else
                {
                    string val = this.archiveLabel.Content.ToString();
                    if (val.Length >= 30)
                    {
                        val = "Archiving...\n";
                    }
                    else
                    {
                        val += ".";
                    }

                    this.archiveLabel.Content = val;

                    this.zipProgressTimeLastUpdate = IXMETRA.Timer.Now.TimeOfDay;
                }
            }
        }

        /// <summary>
        /// On the first visit to a drive, this caches an empty list, shows "Please wait..." and
        /// starts DiscoverImportManifests, which calls back here when it is done. The call back
        /// finds the key and shows "Import file(s)" along with the updated CanImport.
        /// </summary>
        private void LoadImportManifests()
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new LoadCallback(this.LoadImportManifests));
            }
            else
            {
                if (this.manifestSets.ContainsKey(this.SourceDrive))
                {
                    this.importManifests = this.manifestSets[this.SourceDrive];
                    this.importConfigLabel.Content = "Import file(s)";
                    this.RaisePropertyChanged("CanImport");
                }
                else
                {
                    this.importConfigLabel.Content = "Please wait...";
                    this.importManifests = new List<Manifest>();

                    this.manifestSets[this.SourceDrive] = this.importManifests;

                    this.RaisePropertyChanged("CanWait");
                    ThreadPool.QueueUserWorkItem(this.DiscoverImportManifests);
                }
            }
        }

        private System.Version ManifestVersion(Manifest manifest)
        {
            Regex threeFormatRegularExpression = new Regex(@"^(\d+)\.(\d+)\.(\d+)$");
            Match match = threeFormatRegularExpression.Match(manifest.Version);
            if (match.Success)
            {
                return new System.Version(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value), Convert.ToInt32(match.Groups[3].Value), 0);
            }
            else
            {
                Regex fourFormatRegularExpression = new Regex(@"^(\d+)\.(\d+)\.(\d+)\.(\d+)$");
                match = fourFormatRegularExpression.Match(manifest.Version);
                if (match.Success)
                {
                    return new System.Version(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value), Convert.ToInt32(match.Groups[3].Value), Convert.ToInt32(match.Groups[4].Value));
                }
                else
                {
                    Regex oldFormatRegularExpression = new Regex(@"^(\d+)\.(\d+)-(\d+)$");
                    match = oldFormatRegularExpression.Match(manifest.Version);
                    if (match.Success)
                    {
                        return new System.Version(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value), 0, Convert.ToInt32(match.Groups[3].Value));
                    }
                }
            }

            return new System.Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Runs on a pool thread and adds accepted manifests to importManifests. Manifests that
        /// fail to read or do not qualify are skipped silently.
        /// </summary>
        private void DiscoverImportManifests(object notUsed)
        {
            string importFolder = Path.Combine(this.SourceDrive, cImportExports);
            if (Directory.Exists(importFolder))
            {
                foreach (var manifestDirectory in Directory.GetDirectories(importFolder))
                {
                    try
                    {
                        Manifest m = Manifest.ReadManifest(manifestDirectory);

                        if (m != null)
                        {
                            if ((m.ContentType == Manifest.ManifestContents.IOR_FILES_ONLY && this.ManifestVersion(m).CompareTo(this.currentVersion) >= 0) ||
                                (m.ContentType == Manifest.ManifestContents.LD6 && this.ManifestVersion(m).CompareTo(this.currentVersion) == 0))
                            {
                                this.importManifests.Add(m);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Each zip is scanned for manifest.xml entries exactly one folder deep, such as
                // "export1/manifest.xml", so a single zip can yield several manifests.
                foreach (var manifestZip in Directory.GetFiles(importFolder, "*.zip"))
                {
                    try
                    {
                        using (ZipFile zip = new ZipFile(manifestZip))
                        {
                            foreach (ZipEntry entry in zip.Entries)
                            {
                                string[] folderParts = entry.FileName.Split('/');
                                if (folderParts.GetLength(0) == 2 && entry.FileName.ToLower().EndsWith("manifest.xml"))
                                {
                                    using (MemoryStream manifestStream = new MemoryStream())
                                    {
                                        entry.Extract(manifestStream);
                                        manifestStream.Seek(0, SeekOrigin.Begin);

                                        Manifest m = Manifest.ReadManifest(manifestStream, manifestZip);
                                        if (m != null)
                                        {
                                            System.Version idealVersion = this.currentVersion;

                                            // Zip manifests that are not IOR_FILES_ONLY are
                                            // offered without any version check.
                                            if (m.ContentType != Manifest.ManifestContents.IOR_FILES_ONLY)
                                            {
                                                this.importManifests.Add(m);
                                            }
                                            else if (idealVersion.Revision <= 0)
                                            {
                                                System.Version manifestVersion = this.ManifestVersion(m);
                                                if (manifestVersion.CompareTo(idealVersion) >= 0)
                                                {
                                                    if (manifestVersion.Revision == 0 || manifestVersion.Build > idealVersion.Build || manifestVersion.Minor > idealVersion.Minor || manifestVersion.Major > idealVersion.Major)
                                                    {
                                                        this.importManifests.Add(m);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                idealVersion = new System.Version(this.currentVersion.Major, this.currentVersion.Minor, this.currentVersion.Build);
                                                if (this.ManifestVersion(m).CompareTo(idealVersion) >= 0)
                                                {
                                                    this.importManifests.Add(m);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
             
            }

            // Marshals to the UI thread, where the now-cached list updates the label and
            // CanImport.
            this.LoadImportManifests();
        }

        private void StaticLD6LCDWindow_Closed(object sender, EventArgs e)
        {
            IXMETRA.Timer.UI.Remove(this.CheckDeviceStillInserted);
            // Closes this window's handle on the named mutex and clears the field, so ProcessFile
            // no longer takes it.
            if (this.eventLogLock != null)
            {
                this.eventLogLock.Close();
                this.eventLogLock = null;
            }
        }

        private void MoveToNextDrive()
        {
            int curr = this.drives.IndexOf(this.SourceDrive);
            // Wraps around: with 3 drives and index 2, (2+1)%3 gives 0. If SourceDrive is no
            // longer listed, IndexOf returns -1 and the first drive is chosen.
            int next = (curr + 1) % this.drives.Count;
            this.SelectDrive(next);
        }

        /// <summary>
        /// Delegates used with Dispatcher.Invoke to re-run these methods on the UI thread.
        /// </summary>
        private delegate void LoadCallback();

        private delegate void SaveProgressCallback(object sender, SaveProgressEventArgs e);

        private delegate void USBOperationHandler(string operation, string result);

        private bool IsWritable(string drive)
        {
            System.IO.DriveInfo drv = this.GetDriveInfo(drive);

            return true;
        }

        /// <summary>
        /// Timer poll that drops drives which are missing or not ready. Losing SourceDrive during
        /// an archive stops it and records an error for the final report; otherwise the first
        /// remaining drive is selected, and the panel is disabled when none remain. A warning shows
        /// when the count has changed and no operation was stopped, and the window closes once no
        /// drives are left.
        /// </summary>
        private void CheckDeviceStillInserted(object sender, EventArgs args)
        {
            // The loop works on a copy because drives is changed inside it.
            List<string> operatingDrives = new List<string>(this.Drives);

            int originalDrivesCount = this.drives.Count;

            foreach (string drive in operatingDrives)
            {
                bool operationStopped = false;
                System.IO.DriveInfo drv = this.GetDriveInfo(drive);

                if (drv == null || !drv.IsReady)
                {
                    // Critical drive removed - cancel the operation
                    if (drive == this.SourceDrive)
                    {
                        if (!this.CanEject)
                        {
                            this.stop = true;
                            operationStopped = true;
                            this.allErrors.Add(new InvalidOperationException("Drive " + drive + " has been removed"));
                        }

                        this.drives.Remove(drive);

                        if (this.Drives.Count > 0)
                        {
                            this.SelectDrive(0);
                        }

                        this.mainPanel.IsEnabled = this.Drives.Count > 0;
                    }
                    else
                    {
                        this.drives.Remove(drive);
                    }
                }

                if ((this.Drives.Count != originalDrivesCount) && !operationStopped)
                {
                    this.ShowDiskRemovedWarning(operationStopped);
                }

                if (this.Drives.Count == 0)
                {
                    this.Close();
                }
            }
        }

        private void ShowDiskRemovedWarning(bool operationStopped)
        {
            // The dialog is topmost with a single OK button, and the abort line is added only when
            // operationStopped is true.
            new DialogPage("Inserted USB drive removed", "USB drive removed from LD6." + (operationStopped ? ("\r\n\r\nCurrent operation aborted.") : "") + "\r\n\r\nPlease use the Eject button to eject drives.", true) { Topmost = true, ShowingError = true, NoVisibility = Visibility.Hidden, YesLabel = "OK" }.ShowDialog();
        }

        /// <summary>
        /// Fired by the constructor's 10-second timer when no drive has been accepted; it warns and
        /// then closes the window.
        /// </summary>
        private void IssueWritableDiskWarning(object sender, EventArgs args)
        {
            IXMETRA.Timer.Current.Remove(this.CheckDeviceStillInserted);
            new DialogPage("Unable to write to USB drive", "Please ensure a writeable USB drive is\r\nfully inserted.\r\n\r\nRemove USB drive, press OK and reinsert\r\na writeable drive.", true) { Topmost = true, ShowingError = true, NoVisibility = Visibility.Hidden, YesLabel = "OK" }.ShowDialog();
            this.Close();
        }
    }
}
