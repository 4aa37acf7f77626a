/*
 * Defines the demodulator's configuration: receiver control, L-band age limits, RTCM and logging
 * ports, file paths and a demo flag. Settings holds these values as one shared instance, exposed
 * through App, and every property setter stores the value and then calls PropertyUpdated. The
 * static constructor builds a LegacySettings object and passes it to
 * LiveSettings.Construct<Settings>, which produces the shared instance. LegacySettings carries
 * almost the same properties as plain storage without change notification, sets its defaults in
 * Initialise, and lacks LogSource, EventLogHost and EventLogPort.
 */
using System.Xml.Serialization;

using Lorlerix.API.Tools;
using Lorlerix.API;
using IXMETRA;


namespace Lorlerix.Demod
{
   /// <summary>
   /// Live configuration object that also serves as the L-band and logging settings source; each
   /// public property pairs a private field with a setter that calls PropertyUpdated after storing.
   /// </summary>
   public class Settings : LiveSettings, Lorlerix.API.CorrectionDevice.ILBandSettings, Lorlerix.API.ILoggingSettings
   {
      /// <summary>
      /// Backing fields for the properties below; code outside the class reaches them only through
      /// those properties, so writes made there always run PropertyUpdated.
      /// </summary>
      int remotePort;
      int controlNmr;
      string controlHost;
      string controlPort;
      string controlLogging;
      string controlType;

      /// <summary>
      /// The constructor defaults put the warning age below the error age (60 against 90), so a
      /// growing age reaches the warning limit first.
      /// </summary>
      double lBandErrorAge;
      double lBandWarningAge;

      string loggingPath;

      double reserveDiskSpaceGB;
      int writeEverySeconds;
      string rtcmHost;
      int rtcm1Port;
      int rtcm2Port;
      /// <summary>
      /// These three are set by field initialisers, which run before the constructor body and
      /// assign the fields directly, so no PropertyUpdated call happens for their defaults.
      /// </summary>
      string logSource = "LBAND LBR1";
      string eventLogHost = "localhost";
      int eventLogPort = 9101;
      int loggingPort;
      string lbr1Port;
      string stationsDBPath;
      bool demoMode;
      

      /// <summary>
      /// Most defaults go through the property setters, so each one calls PropertyUpdated during
      /// construction. The rtcmHost, rtcm1Port, rtcm2Port and lbr1Port defaults are written
      /// straight to their fields and skip that call.
      /// </summary>
      public Settings()
      {
         RemotePort = 7003;
         ControlNmr = 1;
         ControlHost = "localhost";
         // ControlPort is held as a string, unlike RemotePort and the RTCM ports, which are ints.
         ControlPort = "9003";
         // ControlLogging is also a string, "true" here, not a bool like DemoMode.
         ControlLogging = "true";
         ControlType = "SEPTENTRIO";
         LBandErrorAge = 90;
         LBandWarningAge = 60;
         rtcmHost = "localhost";
         rtcm1Port = 9001;
         rtcm2Port = 9002;
         // Verbatim string, so the backslashes stay literal path separators.
         LoggingPath = @"C:\Lorlerix\Logging";
         LoggingPort = 7080;
         ReserveDiskSpaceGB = 0.1;
         WriteEverySeconds = 300;
         lbr1Port = "ser1";
         StationsDBPath = @"d:\Lorlerix\Common\stations.dat";
         DemoMode = false;
      }



      /// <summary>
      /// Setter order matters: the field is updated before PropertyUpdated runs, so anything it
      /// triggers already reads the new value.
      /// </summary>
      public virtual int RemotePort
      {
         get
         {
            return remotePort;
         }

         set
         {
            remotePort = value;
            PropertyUpdated();
         }
      }

      public virtual int ControlNmr
      {
         get
         {
            return controlNmr;
         }

         set
         {
            controlNmr = value;
            PropertyUpdated();
         }
      }

      public virtual string ControlHost
      {
         get
         {
            return controlHost;
         }

         set
         {
            controlHost = value;
            PropertyUpdated();
         }
      }

      public virtual string ControlPort
      {
         get
         {
            return controlPort;
         }

         set
         {
            controlPort = value;
            PropertyUpdated();
         }
      }

      public virtual string ControlLogging
      {
         get
         {
            return controlLogging;
         }

         set
         {
            controlLogging = value;
            PropertyUpdated();
         }
      }

      public virtual string ControlType
      {
         get
         {
            return controlType;
         }

         set
         {
            controlType = value;
            PropertyUpdated();
         }
      }

      /// <summary>
      /// Any double is accepted; nothing here checks that it stays above LBandWarningAge.
      /// </summary>
      public virtual double LBandErrorAge
      {
         get
         {
            return lBandErrorAge;
         }

         set
         {
            lBandErrorAge = value;
            PropertyUpdated();
         }
      }

      public virtual double LBandWarningAge
      {
         get
         {
            return lBandWarningAge;
         }

         set
         {
            lBandWarningAge = value;
            PropertyUpdated();
         }
      }

      public virtual string LoggingPath
      {
         get
         {
            return loggingPath;
         }

         set
         {
            loggingPath = value;
            PropertyUpdated();
         }
      }

      public virtual double ReserveDiskSpaceGB
      {
         get
         {
            return reserveDiskSpaceGB;
         }

         set
         {
            reserveDiskSpaceGB = value;
            PropertyUpdated();
         }
      }

      public virtual int WriteEverySeconds
      {
         get
         {
            return writeEverySeconds;
         }

         set
         {
            writeEverySeconds = value;
            PropertyUpdated();
         }
      }

      public virtual int LoggingPort
      {
         get
         {
            return loggingPort;
         }

         set
         {
            loggingPort = value;
            PropertyUpdated();
         }
      }

      /// <summary>
      /// From here on the properties are not virtual, so a subclass can override the ones above but
      /// not these.
      /// </summary>
      public string RTCMHost
      {
         get
         {
            return rtcmHost;
         }

         set
         {
            rtcmHost = value;
            PropertyUpdated();
         }
      }

      public int RTCM1Port
      {
         get
         {
            return rtcm1Port;
         }

         set
         {
            rtcm1Port = value;
            PropertyUpdated();
         }
      }

      public int RTCM2Port
      {
         get
         {
            return rtcm2Port;
         }

         set
         {
            rtcm2Port = value;
            PropertyUpdated();
         }
      }

      public string LBR1Port
      {
         get
         {
            return lbr1Port;
         }

         set
         {
            lbr1Port = value;
            PropertyUpdated();
         }
      }
      
      public string StationsDBPath
      {
         get
         {
            return stationsDBPath;
         }

         set
         {
            stationsDBPath = value;
            PropertyUpdated();
         }
      }

      /// <summary>
      /// Defaults to false in both this class and LegacySettings.
      /// </summary>
      public bool DemoMode
      {
         get
         {
            return demoMode;
         }

         set
         {
            demoMode = value;
            PropertyUpdated();
         }
      }

      public string LogSource
      {
         get
         {
            return logSource;
         }

         set
         {
            logSource = value;
            PropertyUpdated();
         }
      }
      public string EventLogHost
      {
         get
         {
            return eventLogHost;
         }

         set
         {
            eventLogHost = value;
            PropertyUpdated();
         }
      }
      public int EventLogPort
      {
         get
         {
            return eventLogPort;
         }

         set
         {
            eventLogPort = value;
            PropertyUpdated();
         }
      }
      /// <summary>
      /// SaveLD3 and SaveFile have the same effect: each calls the inherited Save with no
      /// arguments.
      /// </summary>
      public virtual void SaveLD3()
      {
         Save();
      }

      public virtual void SaveFile()
      {
         Save();
      }


      /// <summary>
      /// The single, shared Settings instance. The static constructor ensures that the files are all read and validated before 
      /// this can be returned.
      /// </summary>
      static Settings liveSettings;

      /// <summary>
      /// Retrieves the settings instance.
      /// </summary>
      public static Settings App
      {
         // The static constructor runs before the first access to any static member of Settings,
         // so this getter returns whatever Construct produced.
         get
         {
            return liveSettings;
         }
      }

      /// <summary>
      /// Static constructor for the Settings class.  By calling the static Construct helper function we construct the settings 
      /// instance and trigger it to read and validate its various settings data.
      /// </summary>
      static Settings()
      {
         // LegacySettings has an empty constructor, so its fields hold type defaults (0, null,
         // false) until its Initialise runs.
         LegacySettings ls = new LegacySettings();
         // A static constructor runs at most once per application domain, so Construct is called
         // once and all users of App share the one object it returns.
         liveSettings = Lorlerix.API.Tools.LiveSettings.Construct<Settings>(ls);
      }
   }

   /// <summary>
   /// Plain settings holder with the same names and types as Settings, except that it has no
   /// LogSource, EventLogHost or EventLogPort. Its setters only store values and call nothing else.
   /// </summary>
   public class LegacySettings : SettingsBase, Lorlerix.API.Tools.ILiveSettingsLocation
   {
      int remotePort;
      int controlNmr;
      string controlHost;
      string controlPort;
      string controlLogging;
      string controlType;

      double lBandErrorAge;
      double lBandWarningAge;

      string loggingPath;

      double reserveDiskSpaceGB;
      int writeEverySeconds;
      string rtcmHost;
      int rtcm1Port;
      int rtcm2Port;
      int loggingPort;
      string lbr1Port;
      string stationsDBPath;
      bool demoMode;

      public LegacySettings()
      {
      }

      /// <summary>
      /// Overrides the SettingsBase hook and assigns LiveSettingsPath first, then the defaults.
      /// These match the Settings constructor except for the L-band ages, which are 60 and 40 here
      /// against 90 and 60 there. The rtcm and lbr1 fields are again written directly.
      /// </summary>
      public override void Initialise()
      {
         LiveSettingsPath = Lorlerix.API.Tools.LiveSettings.DefaultSettingsPath;
         RemotePort = 7003;
         ControlNmr = 1;
         ControlHost = "localhost";
         ControlPort = "9003";
         ControlLogging = "true";
         ControlType = "SEPTENTRIO";
         LBandErrorAge = 60;
         LBandWarningAge = 40;
         rtcmHost = "localhost";
         rtcm1Port = 9001;
         rtcm2Port = 9002;
         LoggingPath = @"C:\Lorlerix\Logging";
         LoggingPort = 7080;
         ReserveDiskSpaceGB = 0.1;
         WriteEverySeconds = 300;
         lbr1Port = "ser1";
         StationsDBPath = @"d:\Lorlerix\Common\stations.dat";
         DemoMode = false;
      }

      public void Validate()
      {
      }

      /// <summary>
      /// Auto-property that stays null until Initialise sets it to
      /// LiveSettings.DefaultSettingsPath.
      /// </summary>
      public string LiveSettingsPath
      {
         get;
         set;
      }

      /// <summary>
      /// Unlike Settings, these setters only assign, so changing a LegacySettings value raises no
      /// update.
      /// </summary>
      public virtual int RemotePort
      {
         get
         {
            return remotePort;
         }

         set
         {
            remotePort = value;
         }
      }

      public virtual int ControlNmr
      {
         get
         {
            return controlNmr;
         }

         set
         {
            controlNmr = value;
         }
      }

      public virtual string ControlHost
      {
         get
         {
            return controlHost;
         }

         set
         {
            controlHost = value;
         }
      }

      public virtual string ControlPort
      {
         get
         {
            return controlPort;
         }

         set
         {
            controlPort = value;
         }
      }

      public virtual string ControlLogging
      {
         get
         {
            return controlLogging;
         }

         set
         {
            controlLogging = value;
         }
      }

      public virtual string ControlType
      {
         get
         {
            return controlType;
         }

         set
         {
            controlType = value;
         }
      }

      public virtual double LBandErrorAge
      {
         get
         {
            return lBandErrorAge;
         }

         set
         {
            lBandErrorAge = value;
         }
      }

      public virtual double LBandWarningAge
      {
         get
         {
            return lBandWarningAge;
         }

         set
         {
            lBandWarningAge = value;
         }
      }

      public virtual string LoggingPath
      {
         get
         {
            return loggingPath;
         }

         set
         {
            loggingPath = value;
         }
      }

      public virtual double ReserveDiskSpaceGB
      {
         get
         {
            return reserveDiskSpaceGB;
         }

         set
         {
            reserveDiskSpaceGB = value;
         }
      }

      public virtual int WriteEverySeconds
      {
         get
         {
            return writeEverySeconds;
         }

         set
         {
            writeEverySeconds = value;
         }
      }

      public virtual int LoggingPort
      {
         get
         {
            return loggingPort;
         }

         set
         {
            loggingPort = value;
         }
      }

      public string RTCMHost
      {
         get
         {
            return rtcmHost;
         }

         set
         {
            rtcmHost = value;
         }
      }

      public int RTCM1Port
      {
         get
         {
            return rtcm1Port;
         }

         set
         {
            rtcm1Port = value;
         }
      }

      public int RTCM2Port
      {
         get
         {
            return rtcm2Port;
         }

         set
         {
            rtcm2Port = value;
         }
      }

      public string LBR1Port
      {
         get
         {
            return lbr1Port;
         }

         set
         {
            lbr1Port = value;
         }
      }

      public string StationsDBPath
      {
         get
         {
            return stationsDBPath;
         }

         set
         {
            stationsDBPath = value;
         }
      }

      public bool DemoMode
      {
         get
         {
            return demoMode;
         }

         set
         {
            demoMode = value;
         }
      }

      /// <summary>
      /// Both save methods call the inherited Save, so they behave the same way.
      /// </summary>
      public virtual void SaveLD3()
      {
         Save();
      }

      public virtual void SaveFile()
      {
         Save();
      }
   }
}
