using System;
using System.Text;
using System.AddIn;
using System.AddIn.Pipeline;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.ComponentModel;
using System.IO;
//
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.CorrectionDevice;
//
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.HostViews;
//
using Lorlerix.LD6.Infrastructure;
//
using IXMETRA.Coord;
using IXMETRA;
using Lorlerix.Device.AddInViews;


namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// This is the basic AddIn class for the LD6 device type.
    /// </summary>
    [AddIn("LD6 Settings",
   Version = "1.0.0.0",
   Publisher = "Lorlerix",
   Description = "Entry Button")]
    public partial class AddInUI : Lorlerix.Device.AddInViews.DeviceAddInView
    {
        /// <summary>
        /// The one add-in instance for the process. The constructor refuses a second instance, and
        /// static helpers such as LogEvent reach the host through it.
        /// </summary>
        private static AddInUI theAddin;

        private string title;
        private string description = "Lorlerix LD6";
        private string devType;
        private int slot = -1;
        private Geog lastPosition = new Geog();
        private AssemblyVersions versions = new AssemblyVersions();

        private Lorlerix.API.CorrectionDevice.StdStationDatabase db;

        public LD6 device;

        #region Class API Functions

        /// <summary>
        /// theAddin is set before InitializeComponent, so anything that reads Instance while the
        /// XAML loads finds this object. This class never clears theAddin, so any later
        /// construction throws.
        /// </summary>
        public AddInUI()
        {
            if (theAddin != null)
            {
                throw new System.InvalidOperationException("Currently unable to create multiple addin instances");
            }
            else
            {
                // Hook up ourselves to container environment
                theAddin = this;

                // Initialize the UI control
                this.InitializeComponent();

                // Get the Lorlerix, addin and controller versions
                // so they are available through the properties
                versions = GetAssemblyVersions(Assembly.GetExecutingAssembly(), "Lorlerix.Device.LD6");

                // Consequently, we are also the DataContext for the UI control
                this.DataContext = this;
                // This object is separate from LD6.Instance. Each LD6 construction writes the
                // software version into Settings.App.
                device = new LD6();
                // The Title setter writes Button.FontSize, so it must run after
                // InitializeComponent has created Button.
                this.Title = "LD6" + Environment.NewLine + "Settings";

            }
        }

        /// <summary>
        /// Only this instance of the class is used as the add-in instance
        /// by the controller.
        /// </summary>
        public static AddInUI Instance
        {
            get
            {
                // Throws until a constructor has run, so static callers such as LogEvent fail
                // rather than return null.
                if (theAddin == null)
                {
                    throw new System.InvalidOperationException("No Addin has been instantiated");
                }
                return theAddin;
            }
        }

        public Lorlerix.API.CorrectionDevice.StdStationDatabase DB
        {
            get { return this.db; }
        }


        // Log an event without extra detail
        public static void LogEvent(string message, Lorlerix.API.Logging.EventType eventType)
        {
            AddInUI.LogEvent(message, "", eventType);
        }

        // Log an event with extra detail
        public static void LogEvent(string message, string detail, Lorlerix.API.Logging.EventType eventType)
        {
            // Messages are dropped until OnInitialize has fetched the event log from the host.
            if (Instance.eventLog == null)
            {
                return;
            }
            EventReport eventReport = new EventReport(message, eventType, Instance.logSource, detail);
            Instance.eventLog.Add(eventReport);
        }

        /// <summary>
        /// The windows must track when the theme has been changed.
        /// They are informed through a host call back.
        /// This method reads the transient theme from the host.
        /// </summary>
        public string CurrentTheme
        {
            get
            {
                return this.currentTheme;
            }
        }




        #endregion

        #region implementation required by the HostedAppsAbstractAddInView class
        protected override void OnInitialize()
        {
            // The event log and log source must be set before the first LogEvent call below, or
            // that call is dropped.
            this.eventLog = this.host.GetEventLog(this.devType);
            this.logSource = "LD6";

            AddInUI.LogEvent("Initialising add-in", EventType.Information);

            try
            {
                // Need Initial Position for station information
                this.host.RequestPosition(this.slot);
                // If loading throws, the error is logged, db stays null and DB returns null.
                this.db = new StdStationDatabase(Path.Combine(Instance.Host.CommonPath, "stations.dat"));

                // Try to read the new style UHF station data, as this
                // also has the new style VSAT station data added in
                string uhfFile = Path.Combine(Instance.Host.CommonPath, "uhf.dat");
                // uhf.dat is optional. Without it the stations from stations.dat are used alone,
                // and only an Information event is logged.
                if (File.Exists(uhfFile) == true)
                {
                    StationListing list = new StationListing();
                    list.LoadFromFile(uhfFile);
                    this.db.UHFCollection.UpdateList(list.UHFStations);
                }
                else
                {
                    AddInUI.LogEvent("Initialisation warning", "No UHF stations database", EventType.Information);
                }

                AddInUI.LogEvent("Initialisation successful", EventType.Information);
            }
            catch (Exception ex)
            {
                // The exception is logged with its message only and not rethrown, so the host
                // carries on with whatever was loaded before the failure.
                AddInUI.LogEvent("Initialisation failed", ex.Message, EventType.Error);
            }
        }

        private void clickMeButton_Click(object sender, RoutedEventArgs e)
        {
            this.OpenWindow();
        }

        public override void OpenWindow()
        {
            // Each click opens a new non-modal window, each with its own navigation.
            DeviceWindow w = new DeviceWindow(this.host);

            w.Show();
        } //OpenWindow()


        /// <summary>
        /// The script methods do nothing; this add-in sends no scripts.
        /// </summary>
        public override void SendCommissioningScript(bool fullReset)
        {
        } //SendCommissioningScript()

        public override void SendOperatingModeScript(bool fullReset, string mode)
        {
        } //SendOperatingScript()

        public override void SendCardInitialisationScript(bool fullReset)
        {
        } //SendCardIntialisationScript()

        public override ILoggerSet GetDataLogger()
        {
            // There is no data logger; callers always receive null.
            return null;
        }

        #endregion


        #region implementation required by the IDeviceAddInView3 class
        /// <summary>
        /// Gets or sets the "friendly" name of an addin instance.
        /// </summary>
        public override string Title
        {
            get { return title; }
            set
            {
                title = value;
                // Converts 3.5 mm to pixels for the current display. Every Title assignment sets
                // the button font size again.
                MillimeterToPixelConverter mm = new MillimeterToPixelConverter();
                double fontSize = (double)mm.Convert(3.5, typeof(double), new object(), System.Globalization.CultureInfo.CurrentUICulture);
                Button.FontSize = fontSize;
            }
        }

        /// <summary>
        /// Gets or sets the textual description of a device. Typically this indicates the type
        /// brand type and model of the unit. 
        /// </summary>
        public override string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Gets a version object indicating the version of the Lorlerix
        /// assemblies the addin requires from its host (working channel install).
        /// </summary>
        public override Version LorlerixAddinVersion
        {
            get
            {
                return this.versions.addin;
            }
        }

        /// <summary>
        /// Gets a version object indicating the version of the firmware for the controller -
        /// this will only have a value if the device is connected and communication with the device
        /// has been established.
        /// </summary>
        public override Version LorlerixControllerVersion
        {
            get
            {
                return this.versions.controller;
            }
        }

        /// <summary>
        /// Gets or sets the type descriptor of this particular addin.
        /// 
        /// It is used by channel panel to organize different tasks according to their usage.
        /// </summary>
        public override string Type
        {
            get { return "MenuItem"; }
        }

        public override string Manufacturer
        {
            get { return "Lorlerix"; }
        }

        public override string Model
        {
            get { return "Not Applicable"; }
        }

        /// <summary>
        /// Should never be needing this - the add-in is the one required for
        /// system operation.
        /// </summary>
        public override int Slot
        {
            get { return slot; }
            set { slot = value; }
        }

        public override string DevType
        {
            get { return devType; }
            set { devType = value; }
        }

        public override string CommissioningScriptPath
        {
            // These members throw NotSupportedException; callers must not read them.
            get { throw new System.NotSupportedException(); }
        }

        public override string OperatingModeScriptPath
        {
            get { throw new System.NotSupportedException(); }
        }

        public override IModuleInformation ModuleInfo
        {
            get { throw new System.NotSupportedException(); }
        }

        public override void NewPosition(double latitude, double longitude)
        {
            // Position data for update to the LD6 Device
            Geog pos = new Geog(new Latitude(new Angle(new Degree(latitude))),
                                   new Longitude(new Angle(new Degree(longitude))),
                                   0.0);
            // Stations are only updated after a move of more than 0.1 km, i.e. 100 m. Smaller
            // position jitter leaves the station lists as they are.
            if (this.db != null && pos.ApproxKM(this.lastPosition) > 0.1)
            {
                // Update relevant stations and our record if we have moved
                foreach (string type in this.db.StationTypes)
                {
                    StdStationInfo collection = this.db.GetCollection(type);
                    collection.UpdatePosition(pos);
                    this.lastPosition = pos;
                }
            }
        }


        #endregion
    }
}
