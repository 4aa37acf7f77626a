/*
 * Holds the LD6 application settings as one process-wide instance, built by the static constructor
 * and reached through App. Each property writes its backing field and then calls PropertyUpdated;
 * Mode also raises ModeChanged after that call. The LAN adapter values are string properties named
 * as adapter plus value, so GetLanValue and SetLanValue can reach them by a composed name through
 * reflection. The nested Location type gives LiveSettings.Construct the path of the settings file.
 */
using System;
using System.IO;
using System.Reflection;
using Lorlerix.API.Tools;

namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// LD6 application settings, kept in LD6Settings.cfg in the application folder. Every setter
    /// calls PropertyUpdated, so a change is saved as it happens.
    /// </summary>
    public class Settings : LiveSettings
    {
        /// <summary>
        /// Set only by the static constructor, so App returns the same object for the life of the
        /// process.
        /// </summary>
        static Settings liveSettings;

        static Settings()
        {
            // The runtime runs a static constructor once, before the first access to App or any
            // other static member, so the settings object is built on first use.
            liveSettings = LiveSettings.Construct<Settings>(new Location());
        }

        /// <summary>
        /// The single shared instance.
        /// </summary>
        public static Settings App
        {
            get
            {
                return liveSettings;
            }
        }

        /// <summary>
        /// Raised after Mode is set.
        /// </summary>
        public event EventHandler<EventArgs> ModeChanged;

        /// <summary>
        /// Field initializers are the values a new instance starts with; each field is read and
        /// written through its matching property.
        /// </summary>
        private LD6Mode mode = LD6Mode.Standard;
        private string softwareVersion = "";
        private bool demoMode;
        private bool debugLogging;
        private bool dravonixRunning;
        private bool commissionFlag;
        private bool useUnifix;
        private string adminUser = "Administrator";
        private string adminPasswordClear = "";
        private string screen1CalibrationAppID = "Screen1Config";
        private string screen2CalibrationAppID = "Screen2Config";
        private string innerScreen1CalibrationScript = "Screen1CalibrationInner.bat";
        private string outerScreen1CalibrationScript = "Screen1CalibrationOuter.bat";
        private string eventLoggerSystemLock = "LorlerixEventLoggerSystemLock";
        private string rtmfvcServiceMachine = "127.0.0.1";
        private int algorithmsSafetyDelay = 30;
        private string commissioningMarker = @"d:\Lorlerix\mmi\Commissioned.txt";
        private string loggerSettingsPath = @"D:\Lorlerix\Logging\Lorlerix.Logger.Service.exe.cfg";
        private string userModifiableFiles = @"c:\Lorlerix\mmi\userfiles.txt";
        private int dataLogControlPort = 9102;
        private string gnssHost = "127.0.0.1";
        private int svPositionDiagnostics;
        private int portLatencyDiagnostics;
        /// <summary>
        /// Number of ports for each module type; stored as plain ints with no range check, so zero
        /// or negative values are kept as given.
        /// </summary>
        private int lbandPortCount = 2;
        private int gnss1PortCount = 3;
        private int gnss2PortCount = 2;
        private int ialaPortCount = 1;
        private int hfPortCount = 1;
        private int uhfPortCount = 2;
        /// <summary>
        /// Each adapter starts in mode DHCP with empty address, mask and gateway; these eight
        /// fields back the LAN1_ and LAN2_ properties that GetLanValue and SetLanValue look up by
        /// name.
        /// </summary>
        private string lan1Mode = "DHCP";
        private string lan1IPAddress = "";
        private string lan1SubnetMask = "";
        private string lan1GatewayAddress = "";
        private string lan2Mode = "DHCP";
        private string lan2IPAddress = "";
        private string lan2SubnetMask = "";
        private string lan2GatewayAddress = "";

        public LD6Mode Mode
        {
            get { return mode; }
            // Setting the same mode again is not filtered out: it still calls PropertyUpdated and
            // raises ModeChanged. The field is written first, so the save and every handler see
            // the new value.
            set
            {
                mode = value;
                PropertyUpdated();
                // Copying the delegate to a local means a handler removed on another thread
                // between the null check and the call cannot leave a null to invoke.
                EventHandler<EventArgs> handler = ModeChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Each remaining property has the same shape: assign the field, then call PropertyUpdated,
        /// with no validation or equality check, so a null string or any int is stored as given.
        /// </summary>
        public string SoftwareVersion { get { return softwareVersion; } set { softwareVersion = value; PropertyUpdated(); } }
        public bool DemoMode { get { return demoMode; } set { demoMode = value; PropertyUpdated(); } }
        public bool DebugLogging { get { return debugLogging; } set { debugLogging = value; PropertyUpdated(); } }
        public bool DravonixRunning { get { return dravonixRunning; } set { dravonixRunning = value; PropertyUpdated(); } }
        public bool CommissionFlag { get { return commissionFlag; } set { commissionFlag = value; PropertyUpdated(); } }
        public bool UseUnifix { get { return useUnifix; } set { useUnifix = value; PropertyUpdated(); } }
        public string AdminUser { get { return adminUser; } set { adminUser = value; PropertyUpdated(); } }
        public string AdminPasswordClear { get { return adminPasswordClear; } set { adminPasswordClear = value; PropertyUpdated(); } }
        public string Screen1CalibrationAppID { get { return screen1CalibrationAppID; } set { screen1CalibrationAppID = value; PropertyUpdated(); } }
        public string Screen2CalibrationAppID { get { return screen2CalibrationAppID; } set { screen2CalibrationAppID = value; PropertyUpdated(); } }
        public string InnerScreen1CalibrationScript { get { return innerScreen1CalibrationScript; } set { innerScreen1CalibrationScript = value; PropertyUpdated(); } }
        public string OuterScreen1CalibrationScript { get { return outerScreen1CalibrationScript; } set { outerScreen1CalibrationScript = value; PropertyUpdated(); } }
        public string EventLoggerSystemLock { get { return eventLoggerSystemLock; } set { eventLoggerSystemLock = value; PropertyUpdated(); } }
        public string RTMFVCServiceMachine { get { return rtmfvcServiceMachine; } set { rtmfvcServiceMachine = value; PropertyUpdated(); } }
        public int AlgorithmsSafetyDelay { get { return algorithmsSafetyDelay; } set { algorithmsSafetyDelay = value; PropertyUpdated(); } }
        public string CommissioningMarker { get { return commissioningMarker; } set { commissioningMarker = value; PropertyUpdated(); } }
        public string LoggerSettingsPath { get { return loggerSettingsPath; } set { loggerSettingsPath = value; PropertyUpdated(); } }
        public string UserModifiableFiles { get { return userModifiableFiles; } set { userModifiableFiles = value; PropertyUpdated(); } }
        public int DataLogControlPort { get { return dataLogControlPort; } set { dataLogControlPort = value; PropertyUpdated(); } }
        public string GnssHost { get { return gnssHost; } set { gnssHost = value; PropertyUpdated(); } }
        public int SVPositionDiagnostics { get { return svPositionDiagnostics; } set { svPositionDiagnostics = value; PropertyUpdated(); } }
        public int PortLatencyDiagnostics { get { return portLatencyDiagnostics; } set { portLatencyDiagnostics = value; PropertyUpdated(); } }
        public int LbandPortCount { get { return lbandPortCount; } set { lbandPortCount = value; PropertyUpdated(); } }
        public int Gnss1PortCount { get { return gnss1PortCount; } set { gnss1PortCount = value; PropertyUpdated(); } }
        public int Gnss2PortCount { get { return gnss2PortCount; } set { gnss2PortCount = value; PropertyUpdated(); } }
        public int IalaPortCount { get { return ialaPortCount; } set { ialaPortCount = value; PropertyUpdated(); } }
        public int HfPortCount { get { return hfPortCount; } set { hfPortCount = value; PropertyUpdated(); } }
        public int UhfPortCount { get { return uhfPortCount; } set { uhfPortCount = value; PropertyUpdated(); } }
        public string LAN1_Mode { get { return lan1Mode; } set { lan1Mode = value; PropertyUpdated(); } }
        public string LAN1_IPAddress { get { return lan1IPAddress; } set { lan1IPAddress = value; PropertyUpdated(); } }
        public string LAN1_SubnetMask { get { return lan1SubnetMask; } set { lan1SubnetMask = value; PropertyUpdated(); } }
        public string LAN1_GatewayAddress { get { return lan1GatewayAddress; } set { lan1GatewayAddress = value; PropertyUpdated(); } }
        public string LAN2_Mode { get { return lan2Mode; } set { lan2Mode = value; PropertyUpdated(); } }
        public string LAN2_IPAddress { get { return lan2IPAddress; } set { lan2IPAddress = value; PropertyUpdated(); } }
        public string LAN2_SubnetMask { get { return lan2SubnetMask; } set { lan2SubnetMask = value; PropertyUpdated(); } }
        public string LAN2_GatewayAddress { get { return lan2GatewayAddress; } set { lan2GatewayAddress = value; PropertyUpdated(); } }

        /// <summary>
        /// Reads the setting named after the adapter and the value, e.g. "LAN1" and "_IPAddress";
        /// null when there is no such setting.
        /// </summary>
        public string GetLanValue(string lanName, string valueName)
        {
            // The property name is the plain concatenation: lanName "LAN2" with valueName
            // "_SubnetMask" gives LAN2_SubnetMask. GetProperty matches names case-sensitively, so
            // "lan2" finds nothing and the method returns null.
            PropertyInfo pi = GetType().GetProperty(lanName + valueName);
            // Only string properties may be named here. lanName "Lband" with valueName "PortCount"
            // resolves to the int property LbandPortCount, and the cast then throws
            // InvalidCastException instead of returning null.
            return (pi == null) ? null : (string)pi.GetValue(this, null);
        }

        /// <summary>
        /// Stores the setting named after the adapter and the value; an unknown name is ignored.
        /// </summary>
        public void SetLanValue(string lanName, string valueName, string value)
        {
            // Uses the same name composition as GetLanValue. PropertyInfo.SetValue runs the
            // property setter, so the change reaches PropertyUpdated just as a direct assignment
            // would.
            PropertyInfo pi = GetType().GetProperty(lanName + valueName);
            if (pi != null)
            {
                // The value must fit the property type: naming an int property such as
                // LbandPortCount with a string value throws ArgumentException rather than being
                // ignored.
                pi.SetValue(this, value, null);
            }
        }

        private class Location : ILiveSettingsLocation
        {
            public string LiveSettingsPath
            {
                // BaseDirectory does not change with the current working directory, so the file is
                // found in the same place however the process is started.
                get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LD6Settings.cfg"); }
            }
        }
    }
}
