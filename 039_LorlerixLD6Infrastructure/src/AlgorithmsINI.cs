/*
 * Reads and edits one INI file through a shared cached object, switching its numbered INPUT_,
 * FIX_, OUTPUT_ and RAWDAT_ sections for receiver cards, external RTCM streams and output streams.
 * At startup, EnsureLiveConfiguration or EnsureLiveINIFile copies the INI and its CalcFiles from
 * the fallback location into the live location when they are missing. The setters then write keys
 * such as enabled, coder, coderopt and events straight into TheINI. The static constructor fills
 * two lookup tables that tie each PositionService to its FIX_ section and its display text.
 * GetFixNumber joins those tables, so a stream label becomes the fix id used in an output's event
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Lorlerix.API.Logging;
using System.Diagnostics;
using IXMETRA;
using Lorlerix.API;
using Lorlerix.Device.HostViews;
using Lorlerix.Utils;

namespace Lorlerix.LD6.Infrastructure
{
    public static class AlgorithmsINI
    {
        #region Algorithm ini section names
        /// <summary>
        /// INI section names for the receiver and correction inputs; INPUT_7 onward belong to
        /// external RTCM streams and are reached through xrtcmBaseInput.
        /// </summary>
        private const string oem6Input = "INPUT_1";
        private const string lbandInput = "INPUT_2";
        private const string hfInput = "INPUT_3";
        private const string uhfInput = "INPUT_4";
        private const string ialaInput = "INPUT_5";
        private const string topconInput = "INPUT_6";

		/// <summary>
		/// FIX_ sections; the trailing digit of these names is what GetFixNumber returns as the
		/// selid used in output event filters.
		/// </summary>
		private const string stdFix = "FIX_1";
        private const string stdPlusFix = "FIX_2";
        private const string ultraFix = "FIX_3";
        private const string dGlonassFix = "FIX_4";
        private const string apexFix = "FIX_5";
        private const string externalFix = "FIX_6";
        /// <summary>
        /// Offset added to a one-based external RTCM stream index to get its INPUT_ section: stream
        /// 1 maps to INPUT_7 and stream 3 to INPUT_9.
        /// </summary>
        private const int xrtcmBaseInput = 6;
        #endregion

        #region File locations
        /// <summary>
        /// Template copy used to seed the live INI and CalcFiles when they are missing; liveFile is
        /// the copy that TheINI reads and edits.
        /// </summary>
        private static string fallbackFile = @"c:\Lorlerix\RTMFVC\rtmfvc.ini";
        private static string liveFile = @"d:\Lorlerix\RTMFVC\rtmfvc.ini";
        #endregion

        /// <summary>
        /// Single shared CachedIniFile behind every read and write in this class. It is built once
        /// from the value liveFile has at type initialisation, so assigning INILocation afterwards
        /// does not redirect it.
        /// </summary>
        public static IXMETRA.IniFile TheINI
        {
            get { return theIniFile; }
        }

        #region Setting methods
        /// <summary>
        /// Backing values for the host properties; each setter turns null or empty into localhost,
        /// so the getters never return null or empty.
        /// </summary>
        private static string gnsshost = "localhost";
        private static string lbandhost = "localhost";
        private static string hfhost = "localhost";
        private static string uhfhost = "localhost";
        private static string ialahost = "localhost";
        /// <summary>
        /// Value of an external RTCM input's name key that marks the stream as XRTCMType.Lorlerix
        /// rather than External.
        /// </summary>
        private const string xrtcmAsLorlerix = "DGPS";

        /// <summary>
        /// Changes only the path used by EnsureLiveINIFile and EnsureLiveConfiguration; the INI
        /// object already open behind TheINI keeps its original path.
        /// </summary>
        public static string INILocation
        {
            get { return liveFile; }
            set
            {
                liveFile = value;
            }
        }

        public static string FallbackLocation
        {
            get { return fallbackFile; }
            set
            {
                fallbackFile = value;
            }
        }

        public static string GNSSHost
        {
            get { return gnsshost; }
            set
            {
                if (value != null && value != string.Empty)
                    gnsshost = value;
                else
                    gnsshost = "localhost";
            }
        }

        public static string LBandHost
        {
            get { return lbandhost; }
            set
            {
                if (value != null && value != string.Empty)
                    lbandhost = value;
                else
                    lbandhost = "localhost";
            }
        }

        public static string HFHost
        {
            get { return hfhost; }
            set
            {
                if (value != null && value != string.Empty)
                    hfhost = value;
                else
                    hfhost = "localhost";
            }
        }

        public static string UHFHost
        {
            get { return uhfhost; }
            set
            {
                if (value != null && value != string.Empty)
                    uhfhost = value;
                else
                    uhfhost = "localhost";
            }
        }

        public static string IALAHost
        {
            get { return ialahost; }
            set
            {
                if (value != null && value != string.Empty)
                    ialahost = value;
                else
                    ialahost = "localhost";
            }
        }

        /// <summary>
        /// Seeds the live INI, then copies each fallback CalcFiles entry into the live CalcFiles
        /// folder, collecting problems in errors, which must not be null. Files already in the live
        /// folder are never overwritten, so only missing ones are copied. With the default paths,
        /// the folders compared are c:\Lorlerix\RTMFVC\CalcFiles and d:\Lorlerix\RTMFVC\CalcFiles.
        /// </summary>
        public static bool EnsureLiveConfiguration(List<string> errors)
        {
            bool state = EnsureLiveINIFile();
            // Only the live INI path is reported here; the calc file checks still run, so every
            // problem is collected in one pass.
            if (!state)
                errors.Add(liveFile);

            string fallbackDir = Path.Combine(Path.GetDirectoryName(fallbackFile), "CalcFiles");
            string liveDir = Path.Combine(Path.GetDirectoryName(liveFile), "CalcFiles");

            // Without the fallback folder nothing can be copied, so the method stops and returns
            // false even when the INI step succeeded.
            if (!Directory.Exists(fallbackDir))
            {
                if (Directory.Exists(liveDir))
                    errors.Add("Fallback dir not found - can't verify live calc files");
                else
                    errors.Add("No live or fallback calc files found");
                return false;
            }
            if (!Directory.Exists(liveDir))
                Directory.CreateDirectory(liveDir);

            foreach (var file in Directory.GetFiles(fallbackDir))
            {
                var newFile = Path.Combine(liveDir, Path.GetFileName(file));
                if (!File.Exists(newFile))
                {
                    try
                    {
                        File.Copy(file, newFile);
                    }
                    catch (Exception)
                    {
                        // A failed copy makes the overall result false and is reported by file
                        // name, but the remaining copies still go ahead.
                        state = false;
                        errors.Add(Path.GetFileName(file));
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Returns false only when an exception is thrown. A missing fallback file, or a fallback
        /// path equal to the live path ignoring case, is logged as a warning and still returns true
        /// with no live file created. An existing live file is left untouched.
        /// </summary>
        public static bool EnsureLiveINIFile()
        {
            try
            {
                if (!File.Exists(liveFile))
                {
                    var msg = new EventReport("Error ensuring Algorithms ini file", EventType.Information, "System", "No live ini file");
                    EventLogger.TheEventLog.Add(msg);

                    Directory.CreateDirectory(Path.GetDirectoryName(liveFile));

                    // The case-insensitive comparison keeps the file from being copied onto itself
                    // when both locations name the same path; this File.Copy overload does not
                    // overwrite.
                    if (File.Exists(fallbackFile) && fallbackFile.ToLower() != liveFile.ToLower())
                        File.Copy(fallbackFile, liveFile);
                    else
                    {
                        msg = new EventReport("Error ensuring Algorithms ini file", EventType.Warning, "System", "No default ini file");
                        EventLogger.TheEventLog.Add(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = new EventReport("Caught exception", EventType.Error, "System", ex.ToString());
                EventLogger.TheEventLog.Add(msg);
                Trace.WriteLine("Error reading ini: " + ex.ToString());
                return false;
            }
            return true;
        }

        public static void SetHFEnableState(bool state)
        {
            GetPort(DeviceType.HF, DevicePort.DATA1);
            // HF, UHF and IALA inputs live in INPUT_3, INPUT_4 and INPUT_5, and the flag is stored
            // as 1 or 0.
            TheINI.WriteValue(hfInput, "enabled", state ? 1 : 0);
        }

        public static void SetUHFEnableState(bool state)
        {
            GetPort(DeviceType.UHF, DevicePort.DATA1);
            TheINI.WriteValue(uhfInput, "enabled", state ? 1 : 0);
        }

        public static void SetIALAEnableState(bool state)
        {
            GetPort(DeviceType.IALA, DevicePort.DATA1);
            TheINI.WriteValue(ialaInput, "enabled", state ? 1 : 0);
        }

        /// <summary>
        /// Reads the connection key of the stream's input section and parses its fourth
        /// comma-separated field, so host,localhost,port,5000 yields 5000. A field that is missing
        /// or not an integer leaves the result at 0, because any exception from splitting is
        /// swallowed.
        /// </summary>
        public static int GetXRTCMPort(int streamIndex)
        {
            var section = "INPUT_" + (streamIndex + xrtcmBaseInput);
            var connectionType = TheINI.ReadValue(section, "connection");
            int port = 0;
            try { int.TryParse(connectionType.Split(',')[3], out port); } catch (Exception) { }
            return port;
        }

        public static bool GetXRTCMEnableState(int streamIndex)
        {
            var section = "INPUT_" + (streamIndex + xrtcmBaseInput);
            // Only the exact text 1 counts as enabled; any other value, including a missing key,
            // reads as disabled.
            return TheINI.ReadValue(section, "enabled") == "1";
        }

        public static void SetXRTCMEnableState(int streamIndex, bool state)
        {
            var section = "INPUT_" + (streamIndex + xrtcmBaseInput);
            TheINI.WriteValue(section, "enabled", state ? 1 : 0);
        }

        /// <summary>
        /// Remembers the enabled state of external RTCM streams 1 to 3 (INPUT_7 to INPUT_9) and
        /// then disables them all. A second call before restoring overwrites the saved states with
        /// the now-disabled ones.
        /// </summary>
        public static void SaveAndResetExternalRTCMSettings()
        {
            for (int i = 1; i <= 3; i++)
            {
                savedExternalRTCMSettings[i] = GetXRTCMEnableState(i);
                SetXRTCMEnableState(i, false);
            }
        }

        /// <summary>
        /// Writes back the states stored by SaveAndResetExternalRTCMSettings, which must have run
        /// first: before any save, the dictionary lookup for key 1 throws KeyNotFoundException.
        /// </summary>
        public static void RestoreExternalRTCMSettings()
        {
            for (int i = 1; i <= 3; i++)
            {
                SetXRTCMEnableState(i, savedExternalRTCMSettings[i]);
            }
        }

        /// <summary>
        /// Keyed by stream index 1 to 3 and filled only by SaveAndResetExternalRTCMSettings.
        /// </summary>
        private static Dictionary<int, bool> savedExternalRTCMSettings = new Dictionary<int, bool>();

        public static XRTCMType GetXRTCMStreamType(int streamIndex)
        {
            var section = "INPUT_" + (streamIndex + xrtcmBaseInput);
            // Only a name equal to DGPS maps to XRTCMType.Lorlerix; every other name, including a
            // missing one, is treated as External.
            return TheINI.ReadValue(section, "name") == xrtcmAsLorlerix ? XRTCMType.Lorlerix : XRTCMType.External;
        }

        public static void SetXRTCMStreamType(int streamIndex, XRTCMType type)
        {
            var section = "INPUT_" + (streamIndex + xrtcmBaseInput);
            // A non-Lorlerix stream gets a numbered name such as External RTCM 2, which
            // GetXRTCMStreamType reads back as External because it differs from DGPS.
            TheINI.WriteValue(section, "name", type == XRTCMType.Lorlerix ? xrtcmAsLorlerix : "External RTCM " + streamIndex);
        }

        /// <summary>
        /// Sets up OUTPUT_16 as an NMEA GGA stream served over TCP on localhost at the RTMFVC GGA
        /// port. It writes only while the section is not enabled, so an already enabled OUTPUT_16
        /// keeps its existing settings. With port 5000, the connection value becomes
        /// host,localhost,port,5000; if no mapping is found, the port part is empty.
        /// </summary>
        public static void ActivateInternalGGAOutput()
        {
            if (TheINI.ReadValue("OUTPUT_16", "enabled") != "1")
            {
                string port = string.Empty;
                port = GetPort(DeviceType.RTMFVC, DevicePort.GGA);

                TheINI.WriteValue("OUTPUT_16", "enabled", 1);
                TheINI.WriteValue("OUTPUT_16", "rid", "GPSR");
                TheINI.WriteValue("OUTPUT_16", "name", "GGA Output");
                TheINI.WriteValue("OUTPUT_16", "description", "GGA Output for internal use");
                TheINI.WriteValue("OUTPUT_16", "interface", "tcps");
                TheINI.WriteValue("OUTPUT_16", "connection", "host,localhost" + ",port," + port);
                TheINI.WriteValue("OUTPUT_16", "coder", "nmea");
                TheINI.WriteValue("OUTPUT_16", "coderopt", "fmt,gga");
                TheINI.WriteValue("OUTPUT_16", "events", "selmode,byfix\r\n");
            }
        }

        /// <summary>
        /// Switches the best-fix output section, OUTPUT_17, on or off through its enabled flag.
        /// </summary>
        public static void SetBestFixOutput(bool state)
        {
            foreach (var value in DataPortMapping.PortMappings["Best"])
            {
                string port = value.TcpPort.ToString();
                break;
            }
            TheINI.WriteValue("OUTPUT_17", "enabled", state ? 1 : 0);
        }

        /// <summary>
        /// Switches the diagnostic output section, OUTPUT_20, on or off through its enabled flag.
        /// </summary>
        public static void SetDiagnosticOutput(bool state)
        {
            foreach (var value in DataPortMapping.PortMappings["Diagn."])
            {
                string port = value.TcpPort.ToString();
                break;
            }
            TheINI.WriteValue("OUTPUT_20", "enabled", state ? 1 : 0);
        }

        /// <summary>
        /// Switches RAWDAT_1, the raw HF data section, on or off; the overload below picks the
        /// RAWDAT_ section from an output number.
        /// </summary>
        public static void SetHFOutput(bool state)
        {
            foreach (var value in DataPortMapping.PortMappings["HF"])
            {
                string port = value.TcpPort.ToString();
                break;
            }
            TheINI.WriteValue("RAWDAT_1", "enabled", state ? 1 : 0);
        }

        /// <summary>
        /// Maps output 1, 2 or 3 to RAWDAT_1, RAWDAT_3 or RAWDAT_5 through GetRawNumber; any other
        /// number writes to RAWDAT_-1.
        /// </summary>
        public static void SetHFOutput(bool state, int number)
        {
            foreach (var value in DataPortMapping.PortMappings["Out" + number.ToString()])
            {
                string port = value.TcpPort.ToString();
                break;
            }
            var iniSection = "RAWDAT_" + GetRawNumber(number);
            TheINI.WriteValue(iniSection, "enabled", state ? 1 : 0);
        }

        /// <summary>
        /// Finds devices whose DevType equals the given card type, ignoring case, and reconfigures
        /// the inputs for an OEM6 or Topcon model; other models change nothing. The flag is
        /// reassigned only for OEM6 and Topcon matches, so with several matching devices the result
        /// reflects the last such match.
        /// </summary>
        public static bool SetupAlgorithmsForCard(DeviceType gnssCard)
        {
            bool changedState = false;
            foreach (var device in DeviceManager.Instance.DeviceLst)
            {
                if (string.Compare(device.DevType, gnssCard.ToString(), true) == 0)
                {
                    if (string.Compare(device.Model, DeviceModel.OEM6.ToString(), true) == 0)
                        changedState = SetupForOem6();
                    else if (string.Compare(device.Model, DeviceModel.Topcon.ToString(), true) == 0)
                        changedState = SetupForTopcon();
                }
            }
            return changedState;
        }

        // Note: when not enabled, all are changed, but when disabled, only the OEM6 gets changed - the others remain as they are
        // so each will receive a redundant "off" command, and just a single "on" command depending on which one is active.
        private static bool SetupForOem6()
        {
            // Nothing is written when OEM6 is already enabled, so the result tells the caller
            // whether the INI changed. Enabling OEM6 disables the Topcon input and sets the signal
            // key of the Ultra and Apex fix sections to 0.
            bool currentState = TheINI.ReadValue(oem6Input, "enabled") == "1";
            if (!currentState)
            {
                TheINI.WriteValue(oem6Input, "enabled", "1");
                TheINI.WriteValue(topconInput, "enabled", "0");
                TheINI.WriteValue(ultraFix, "signal", "0");
                TheINI.WriteValue(apexFix, "signal", "0");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of SetupForOem6: enables the Topcon input, disables OEM6 and sets the Ultra and
        /// Apex signal keys to 1, but only when Topcon is not yet enabled. The result is true only
        /// when something was written.
        /// </summary>
        private static bool SetupForTopcon()
        {
            bool currentState = TheINI.ReadValue(topconInput, "enabled") == "1";
            if (!currentState)
            {
                TheINI.WriteValue(oem6Input, "enabled", "0");
                TheINI.WriteValue(topconInput, "enabled", "1");
                TheINI.WriteValue(ultraFix, "signal", "1");
                TheINI.WriteValue(apexFix, "signal", "1");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Output numbers map to every other raw section: 1 to 1, 2 to 3 and 3 to 5, with -1
        /// marking an unsupported number.
        /// </summary>
        private static string GetRawNumber(int number)
        {
            switch (number)
            {
                case 1:
                    return "1";
                case 2:
                    return "3";
                case 3:
                    return "5";
                default:
                    return "-1";
            }
        }

        /// <summary>
        /// Turns a stream label, which must not be null, into the FIX_ digit used as selid. A label
        /// containing + gives 2 and one containing Std gives 1, checked in that order so Std+
        /// resolves to 2. Otherwise, the first service whose description contains the label
        /// supplies the last character of its fix section, so Apex finds FIX_5 and returns 5.
        /// </summary>
        private static string GetFixNumber(string stream)
        {
            if (stream.Contains("+"))
                return "2";
            else if (stream.Contains("Std"))
                return "1";
            else
            {
                foreach (var item in ServiceDescriptions)
                {
                    if (item.Value.Contains(stream))
                    {
                        string section = fixSection[item.Key];
                        return section.Substring(section.Length - 1, 1);
                    }
                }
                return string.Empty; // signal Diagnostics & other
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Returns, as text, the TCP port of the first mapping for the device whose DevicePort
        /// matches, or an empty string when none does.
        /// </summary>
        private static string GetPort(DeviceType device, DevicePort port)
        {
            foreach (var item in DevicePortMapping.PortMappings[device])
            {
                if (item.DevicePort == port)
                    return item.TcpPort.ToString();
            }

            return "";
        }

        /// <summary>
        /// Configures an algorithm output as section OUTPUT_1 followed by the number, so output 3
        /// is OUTPUT_13, together with its HF raw counterpart from SetHFOutput. An empty stream
        /// switches the output off, and an HF stream switches it off and the raw section on. Any
        /// other stream switches the output on and the raw section off before the coder and event
        /// filter are written.
        /// </summary>
        public static void SetAlgorithmsOutput(int number, string stream, List<string> nmeaList)
        {
            string iniSection = "OUTPUT_1" + number.ToString();
            foreach (var item in DataPortMapping.PortMappings["Out" + number.ToString()])
            {
                string port = item.TcpPort.ToString();
                break;
            }

            if (string.IsNullOrEmpty(stream))    // Nothing selected so output is off
            {
                TheINI.WriteValue(iniSection, "enabled", "0");
                return;
            }
            else if (stream.Contains("HF"))      // If this is selecting HF Out section XX is disabled & the HF section, XX, is enabled
            {
                TheINI.WriteValue(iniSection, "enabled", "0");
                SetHFOutput(true, number);
                return;
            }
            else  // Ouput section XX enabled & XX-1 disnabled
            {
                TheINI.WriteValue(iniSection, "enabled", "1");
                SetHFOutput(false, number);
            }

            // Diagnostic streams use the gpsrec coder with GGA format and select every fix, so the
            // NMEA list and fix selection below are skipped.
            if (stream.Contains("Diagn."))
            {
                TheINI.WriteValue(iniSection, "coder", "gpsrec");
                TheINI.WriteValue(iniSection, "coderopt", "fmt,GGA");
                TheINI.WriteValue(iniSection, "events", "selmode,byall");
                return;
            }

            if (stream == string.Empty)
            {
                TheINI.WriteValue(iniSection, "enabled", "0");
                return;
            }

            TheINI.WriteValue(iniSection, "coder", "nmea");
            // The chosen sentences are joined with trailing spaces after fmt,: GGA and VTG give
            // fmt,GGA VTG and, with UseUnifix, fmt,GGA VTG ,unifix,1. An empty list writes an
            // empty coderopt, and nmeaList must not be null on this path.
            string format = "";
            if (nmeaList.Count > 0)
            {
                format += "fmt,";
                for (int j = 0; j < nmeaList.Count; j++)
                {
                    format = format + nmeaList[j] + " ";
                }
                if (Settings.App.UseUnifix)
                    format += ",unifix,1";
            }
            TheINI.WriteValue(iniSection, "coderopt", format);

            string events;
            // Best follows whichever fix the algorithm selects, while other streams are pinned to
            // one fix id. For example, Std gives selmode,byid,selid,1, and a label matching no
            // service leaves selid empty.
            if (stream.Contains("Best"))
                events = "selmode,byfix";
            else
            {
                events = "selmode,byid,selid,";
                events += GetFixNumber(stream);
            }
            TheINI.WriteValue(iniSection, "events", events);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Static field initialisers run in textual order before the static constructor body, and
        /// liveFile comes earlier, so this opens the default live path.
        /// </summary>
        private static CachedIniFile theIniFile = new CachedIniFile(liveFile);
        /// <summary>
        /// Filled by the static constructor; FixServices and ServiceDescriptions return these same
        /// instances rather than copies.
        /// </summary>
        private static Dictionary<PositionService, string> fixSection;
        private static Dictionary<PositionService, string> serviceDescription;

        public static IDictionary<PositionService, string> FixServices
        {
            get { return fixSection; }
        }

        public static IDictionary<PositionService, string> ServiceDescriptions
        {
            get { return serviceDescription; }
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Pairs each PositionService with its FIX_ section and display text. FreeToAir and
        /// External share FIX_6, while Invalid and Unknown have no FIX_ section and carry plain
        /// text instead.
        /// </summary>
        static AlgorithmsINI()
        {
            fixSection = new Dictionary<PositionService, string>();
            serviceDescription = new Dictionary<PositionService, string>();

            fixSection.Add(PositionService.Standard, stdFix);
            fixSection.Add(PositionService.StandardPlus, stdPlusFix);
            fixSection.Add(PositionService.Ultra, ultraFix);
            fixSection.Add(PositionService.Glonass, dGlonassFix);
            fixSection.Add(PositionService.Apex, apexFix);
            fixSection.Add(PositionService.FreeToAir, externalFix);
            fixSection.Add(PositionService.External, externalFix);
            fixSection.Add(PositionService.Invalid, "Unknown");
            fixSection.Add(PositionService.Unknown, "Extra");

            serviceDescription.Add(PositionService.Standard, "Standard");
            serviceDescription.Add(PositionService.StandardPlus, "Standard Plus");
            serviceDescription.Add(PositionService.Ultra, "Ultra");
            serviceDescription.Add(PositionService.Glonass, "dGlonass");
            serviceDescription.Add(PositionService.Apex, "Apex");
            serviceDescription.Add(PositionService.FreeToAir, "GNSS Free Service");
            serviceDescription.Add(PositionService.External, "3rd Party");
            serviceDescription.Add(PositionService.Unknown, "Extra");
            serviceDescription.Add(PositionService.Invalid, "Unknown");
        }
        #endregion
    }
}
