/*
 * Keeps a shared, lazily built list of external executables with their launch hints. The first
 * read of Apps calls Refresh. Refresh replaces the list with three built-in entries. If
 * ExternalApps.xml exists in the configuration folder, Refresh then replaces that whole list with
 * the deserialized one. App looks an entry up by ID and throws when none matches. Calling Refresh
 * again reloads the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Lorlerix.API.Logging;

namespace Lorlerix.LD6.Infrastructure
{
    public class ExternalApp
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. AutoRestart and FullScreen default
        /// to true, the other flags to false, and the IDs, paths and command lines to null.
        /// Elements missing from the XML keep these values.
        /// </summary>
        public ExternalApp() : this(null, null, false, true, false, false, true, false, null) { }
        public ExternalApp(string appID, string[] exePaths,
            bool admin, bool restart, bool waitForExit,
            bool managedApp, bool fullScreen, bool dontReposition,
            string[] commandLines)
        {
            this.AppID = appID;
            this.ExecutablePaths = exePaths;
            this.AdminLoginRequired = admin;
            this.AutoRestart = restart;
            this.WaitForExit = waitForExit;
            this.ManagedApp = managedApp;
            this.FullScreen = fullScreen;
            this.DontReposition = dontReposition;
            this.CommandLines = commandLines;
        }

        public string AppID { get; set; }
        public string[] ExecutablePaths { get; set; }
        public bool AdminLoginRequired { get; set; }
        // Execution Hints
        public bool AutoRestart { get; set; }
        public bool WaitForExit { get; set; }
        public bool ManagedApp { get; set; }
        public bool FullScreen { get; set; }
        public bool DontReposition { get; set; }
        /// <summary>
        /// In the built-in entries, each executable path has a command-line string at the same
        /// index. For example, Screen2Config has two paths and two empty strings.
        /// </summary>
        public string[] CommandLines { get; set; }
    }

    public static class ExternalApps
    {
        private static List<ExternalApp> apps;
        public static ICollection<ExternalApp> Apps
        {
            get
            {
                // Any read of Apps while the list is null rebuilds it. Later reads return the same
                // list object until Refresh runs again.
                if (apps == null) Refresh();
                return apps;
            }
        }

        public static ExternalApp App(string appID)
        {
            foreach (ExternalApp app in ExternalApps.Apps)
                if (app.AppID == appID) return app;
            throw new ArgumentOutOfRangeException("appID", appID, "Given appID not found");
        }

        public static void Refresh()
        {
            // if an app is not admin that means the user can log back in without having to admin mode. 


            apps = new List<ExternalApp>();
            apps.Add(new ExternalApp("Dravonix", new string[] { @"c:\Program Files\Lorlerix\Dravonix\Dravonix.exe" }, 
                /* admin login */ false, /* autorestart */ false,  /* waitforexit */ false, /* managedapp */ false, /* fullscreen */ true, /* donotposition */ false,
                new string[] {""}));

            apps.Add(new ExternalApp("Screen1Config", new string[] { @"c:\Program Files\Tsharc\hwincal.exe" }, true, false, true, false, true, false,
                new string[] { @"-q4 -i20 -d1 -Cal -solo" }));
            apps.Add(new ExternalApp("Screen2Config", new string[] { @"c:\Program Files\eGalaxTouch\MonitorMapping.exe",
                                                                     @"c:\Program Files\eGalaxTouch\xAuto4PtsCal.exe" }, true, false, true, false, true, false,
                new string[] { @"", @""}));

            // Path.Combine throws if the configuration path is null.
            string configFilePath = LD6Paths.MMIConfigPath;
            string fileName = Path.Combine(configFilePath,"ExternalApps.xml");

            // When the file is absent, the three built-in entries stay as the result.
            if (File.Exists(fileName))
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(List<ExternalApp>));
                FileStream myFileStream = null;
                try
                {
                    // FileShare.ReadWrite lets the read succeed while another process has the file
                    // open for writing.
                    myFileStream = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // Entries in the file fully replace the built-in ones rather than being merged
                    // with them.
                    apps = (List<ExternalApp>)mySerializer.Deserialize(myFileStream);
                }
                catch (Exception x)
                {
                    // The assignment above happens only after Deserialize returns, so on any error
                    // the built-in list stays in place.
                    EventLogger.TheEventLog.Add(new EventReport("Error reading permitted appsfile", EventType.Error, "System", x.ToString()));
                }
                finally
                {
                    if (myFileStream != null)
                        myFileStream.Close();
                }
            }
        }
    }
}
