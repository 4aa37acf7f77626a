/*
 * Holds the connection, mode and timeout values the service reads at start-up, as plain properties
 * over private fields. Initialise fills in the defaults, and each property then reads or writes
 * its field directly, with no checks on ranges or nulls.
 */
using System;

using IXMETRA.IO;

using Lorlerix.API;
using Lorlerix.API.Tools;
using Lorlerix.Device.VeltaVel;

namespace Lorlerix.Oem6
{
    public class LegacySettings : IXMETRA.SettingsBase, ILiveSettingsLocation
    {
        public LegacySettings()
        {
        }

        /// <summary>
        /// Overwrites every field, so any value set through the properties before this call is
        /// lost.
        /// </summary>
        public override void Initialise()
        {
            // Starts from the LiveSettings default rather than a fixed string, so the path follows
            // that class.
            liveSettingsPath = LiveSettings.DefaultSettingsPath;
            mode = RunMode.Threaded;
            hostName = "localhost";
            hostPort = 9013;
            remoteName = "localhost";
            remotePort = 7013;
            positionOutPort = 6788;
            hasUI = false;
            loggingPort = 7060;
            wdTimeout = 30;
        }

        public void Validate() 
        {
        }

        /// <summary>
        /// Passes the path through unchanged; no existence or format check is made.
        /// </summary>
        public String LiveSettingsPath
        {
            get 
            {
                return liveSettingsPath;
            }

            set 
            {
                liveSettingsPath = value;
            }
        }

        public RunMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public String HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }

        public int HostPort
        {
            get { return hostPort; }
            set { hostPort = value; }
        }

        public String RemoteName
        {
            get { return remoteName; }
            set { remoteName = value; }
        }

        public int RemotePort
        {
            get { return remotePort; }
            set { remotePort = value; }
        }

        public int PositionOutPort
        {
            get { return positionOutPort; }
            set { positionOutPort = value; }
        }

        public bool HasUI
        {
            get { return hasUI; }
            set { hasUI = value; }
        }

        public int LoggingPort
        {
            get { return loggingPort; }
            set { loggingPort = value; }
        }
        
        public int WatchDogDataTimeout
        {
            get { return wdTimeout; }
            set { wdTimeout = value; }
        }

        private String liveSettingsPath;
        private RunMode mode;
        private String hostName;
        private int hostPort;
        private String remoteName;
        private int remotePort;
        private int positionOutPort;
        private bool hasUI;
        private int loggingPort;
        /// <summary>
        /// Also initialised here so the value is 30 even when Initialise is never called; every
        /// other field stays at its type default (null, zero or false) until then.
        /// </summary>
        private int wdTimeout = 30;
    }
}
