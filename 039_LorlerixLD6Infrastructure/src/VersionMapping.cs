/*
 * Holds the table of software versions allowed for each device type and hardware version, read
 * once from VersionsMap.xml with XmlSerializer. VersionMappingManager.Instance creates the shared
 * manager on first access, reading the file from the configured MMI config path, or from the
 * current directory when that path is null. A missing, unreadable or malformed file leaves an
 * empty manager in place, and read errors are logged to the event log.
 */
namespace Lorlerix.LD6.Infrastructure {

    #region Using Declarations

    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using Lorlerix.API.Logging;
    using System;

    #endregion

    public class VersionMapping {

        #region Properties
        public DeviceType DeviceType { get; set; }
        public string HardwareVersion { get; set; }
        public List<string> SoftwareVersions { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Defaults keep a newly built mapping, or one whose XML omits elements, free of null
        /// strings and lists.
        /// </summary>
        public VersionMapping() {
            Console.WriteLine("New Version mapping");
            DeviceType = DeviceType.EMPTY;
            HardwareVersion = "";
            SoftwareVersions = new List<string>();
        }



        #endregion

    }

    public class VersionMappingManager {

       
        #region Properties 

        public string Version { get; set; }

        List<VersionMapping> versionMaps = new List<VersionMapping>();
        public List<VersionMapping> VersionMaps { 
            get
            {
                return versionMaps;
            }
            set
            {
                versionMaps = value;
            }
        }
        #endregion

        #region Private Fields

        static private VersionMappingManager instance;
        #endregion

        #region Public Methods

        /// <summary>
        /// XmlSerializer creates the manager through this public parameterless constructor when it
        /// deserializes the file.
        /// </summary>
        public VersionMappingManager() {
            Version = "";
        }

        /// <summary>
        /// Loads on first access only; after that every call returns the same instance, even if
        /// loading left it empty.
        /// </summary>
        public static VersionMappingManager Instance {
            get {
                if (instance == null) {
                    Console.WriteLine("Creating Instance");
                    LoadFromFile();
                }
                return instance;
            }
        }

     #endregion

        #region Private Methods

        private static void LoadFromFile() {
            Console.WriteLine("LoadFromFile");
            
            string path = LD6Paths.MMIConfigPath;
            if (path == null)
            {
                path = Environment.CurrentDirectory;
            }
            string configFileName = Path.Combine(path, "VersionsMap.xml");
            // An empty manager is assigned before reading, so instance is non-null whatever
            // happens below.
            instance = new VersionMappingManager();
            
            if (File.Exists(configFileName)) {
                FileStream stream = null;
                
                try {
                    stream = new FileStream(configFileName, FileMode.Open, FileAccess.Read);
                    XmlSerializer serializer = new XmlSerializer(typeof(VersionMappingManager));
                    instance = (VersionMappingManager)serializer.Deserialize(stream);
                }
                catch (Exception ex) {
                    EventLogger.TheEventLog.Add(new EventReport("Error reading Version mapping file", EventType.Error, "System", ex.Message));
                  
                }
                finally {
                    if (stream != null) {
                     stream.Close();
                    }
                    stream = null;
                }
            }
           
        }
        #endregion
    }



}
