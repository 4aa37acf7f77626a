/*
 * Holds the application's host and port numbers as a LiveSettings subclass, reached through the
 * static Settings.App instance. The static constructor builds a LegacySettings, passes it to
 * LiveSettings.Construct<Settings>, and keeps the result for App. Every setter stores the value
 * and then calls PropertyUpdated. LegacySettings carries a settings path plus host, in-port and
 * out-port values matching the defaults of Settings' Host, InPort and OutPort.
 */
using IXMETRA;

using Lorlerix.API.Tools;

namespace VDPAux
{
    public class Settings : LiveSettings
    {
        static Settings liveSettings;

        /// <summary>
        /// C# runs this before any static member is first used, so App is already set when code
        /// such as AsteRxPositionReceiver reads Settings.App.Host.
        /// </summary>
        static Settings()
        {
            LegacySettings legacySettings = new LegacySettings();

            liveSettings = LiveSettings.Construct<Settings>(legacySettings);
        }

        /// <summary>
        /// Field initializers supply the defaults. AsteRxPositionReceiver connects to Host on
        /// AsteRxPositionInPort, which is 6789 unless changed.
        /// </summary>
        private string host = "localhost";

        /// <summary>
        /// positionInPortRtmfvc and positionOutPort are exposed as InPort and OutPort rather than
        /// under names matching their fields.
        /// </summary>
        private int positionInPortRtmfvc = 5000;
        private int positionInPortAsteRx = 6789;
        private int positionOutPort = 6788;

        /// <summary>
        /// NMEA, GGA and Dravonix inputs and outputs are kept as separate ports, each with its own
        /// property below.
        /// </summary>
        private int nmeaInPortRtmfvcGGA = 5600;
        private int nmeaInPortRtmfvc1 = 19116;
        private int nmeaInPortRtmfvc2 = 19117;
        private int nmeaInPortRtmfvc3 = 19118;
        private int dravonixInPortRtmfvc = 5611;

        private int nmeaInPortAsteRx = 9011;

        private int nmeaOutPort1 = 19016;
        private int nmeaOutPort2 = 19017;
        private int nmeaOutPort3 = 19018;
        private int dravonixOutPort = 5601;

        public Settings()
        {
        }

        public string Host
        {
            get
            {
                return this.host;
            }
            set
            {
                this.host = value;
                // Called after the field is stored, so PropertyUpdated sees the new value.
                this.PropertyUpdated();
            }
        }

        public int AsteRxPositionInPort
        {
            get
            {
                return this.positionInPortAsteRx;
            }
            set
            {
                this.positionInPortAsteRx = value;
                this.PropertyUpdated();
            }
        }

        /// <summary>
        /// Reads and writes positionInPortRtmfvc, default 5000.
        /// </summary>
        public int InPort
        {
            get
            {
                return this.positionInPortRtmfvc;
            }
            set
            {
                this.positionInPortRtmfvc = value;
                this.PropertyUpdated();
            }
        }

        public int OutPort
        {
            get
            {
                return this.positionOutPort;
            }
            set
            {
                this.positionOutPort = value;
                this.PropertyUpdated();
            }
        }

        public int RtmfvcGGAInPort
        {
            get
            {
                return this.nmeaInPortRtmfvcGGA;
            }
            set
            {
                this.nmeaInPortRtmfvcGGA = value;
                this.PropertyUpdated();
            }
        }

        public int RtmfvcNMEAInPort1
        {
            get
            {
                return this.nmeaInPortRtmfvc1;
            }
            set
            {
                this.nmeaInPortRtmfvc1 = value;
                this.PropertyUpdated();
            }
        }

        public int RtmfvcNMEAInPort2
        {
            get
            {
                return this.nmeaInPortRtmfvc2;
            }
            set
            {
                this.nmeaInPortRtmfvc2 = value;
                this.PropertyUpdated();
            }
        }

        public int RtmfvcNMEAInPort3
        {
            get
            {
                return this.nmeaInPortRtmfvc3;
            }
            set
            {
                this.nmeaInPortRtmfvc3 = value;
                this.PropertyUpdated();
            }
        }

        public int RtmfvcDravonixInPort
        {
            get
            {
                return this.dravonixInPortRtmfvc;
            }
            set
            {
                this.dravonixInPortRtmfvc = value;
                this.PropertyUpdated();
            }
        }

        public int AsteRxNMEAInPort
        {
            get
            {
                return this.nmeaInPortAsteRx;
            }
            set
            {
                this.nmeaInPortAsteRx = value;
                this.PropertyUpdated();
            }
        }


        public int NMEAOutPort1
        {
            get
            {
                return this.nmeaOutPort1;
            }
            set
            {
                this.nmeaOutPort1 = value;
                this.PropertyUpdated();
            }
        }

        public int NMEAOutPort2
        {
            get
            {
                return this.nmeaOutPort2;
            }
            set
            {
                this.nmeaOutPort2 = value;
                this.PropertyUpdated();
            }
        }

        public int NMEAOutPort3
        {
            get
            {
                return this.nmeaOutPort3;
            }
            set
            {
                this.nmeaOutPort3 = value;
                this.PropertyUpdated();
            }
        }

        public int DravonixOutPort
        {
            get
            {
                return this.dravonixOutPort;
            }
            set
            {
                this.dravonixOutPort = value;
                this.PropertyUpdated();
            }
        }

        /// <summary>
        /// Returns the instance made in the static constructor. A Settings created through the
        /// public constructor is a separate object, and App does not return it.
        /// </summary>
        public static Settings App
        {
            get
            {
                return liveSettings;
            }
        }
    }


    /// <summary>
    /// Supplies the settings path through ILiveSettingsLocation and keeps host and port values. Its
    /// setters store values without calling any update method.
    /// </summary>
    class LegacySettings : SettingsBase, ILiveSettingsLocation
    {
        private string liveSettingsPath;
        private string host;
        private int inPort;
        private int outPort;

        public LegacySettings()
        {
        }

        /// <summary>
        /// Sets the path from LiveSettings.DefaultSettingsPath, the host to localhost, the in port
        /// to 5000 and the out port to 6788, the same values as the Settings defaults for Host,
        /// InPort and OutPort.
        /// </summary>
        public override void Initialise()
        {
            liveSettingsPath = LiveSettings.DefaultSettingsPath;

            host = "localhost";
            inPort = 5000;
            outPort = 6788;
        }

        public void Validate()
        {
        }

        /// <summary>
        /// Stays null until Initialise runs or the setter is used.
        /// </summary>
        public string LiveSettingsPath
        {
            get
            {
                return this.liveSettingsPath;
            }
            set
            {
                this.liveSettingsPath = value;
            }
        }

        public string Host
        {
            get
            {
                return this.host;
            }
            set
            {
                this.host = value;
            }
        }

        public int InPort
        {
            get
            {
                return this.inPort;
            }
            set
            {
                this.inPort = value;
            }
        }

        public int OutPort
        {
            get
            {
                return this.outPort;
            }
            set
            {
                this.outPort = value;
            }
        }
    }
}
