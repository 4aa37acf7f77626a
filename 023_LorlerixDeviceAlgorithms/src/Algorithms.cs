/*
 * A single shared instance that reads and writes the algorithm engine's ini settings through
 * AlgorithmsINI and follows the engine's live solution. Most setters write ini keys, raise
 * PropertyChanged, and can call ReloadIniFile, which clears the cached ini and restarts the engine
 * service so it reads the file again. SetHost must come before Initialise, because Initialise
 * starts the reader thread only when a host is set. That thread connects to the engine's GGA port
 * and passes each line to OnSentence. OnSentence updates UTCTime, PositionMode and PrimaryService
 * and raises their change events on the reader thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using IXMETRA;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// The algorithm engine as the add-in's pages see it. Its settings are the engine's ini file
    /// (AlgorithmsINI, one FIX_n section per service, INPUT_n per correction input); its live
    /// solution is read from the engine's internal GGA output on the service machine.
    /// </summary>
    public class Algorithms : INotifyPropertyChanged
    {
        /// <summary>
        /// Ini sections of the HF, UHF and IALA correction inputs; each one is on only when its
        /// "enabled" key is "1".
        /// </summary>
        private const string hfInput = "INPUT_3";
        private const string uhfInput = "INPUT_4";
        private const string ialaInput = "INPUT_5";
        private const string generalSection = "GENERAL";
        /// <summary>
        /// The FIX section whose "service" key names the PPP service.
        /// </summary>
        private const string pppSection = "FIX_5";
        /// <summary>
        /// Name of the engine's service, which ReloadIniFile stops and starts.
        /// </summary>
        private const string engineService = "Algorithms";

        private static readonly Algorithms instance = new Algorithms();

        private HostObject host;
        private string serviceMachine = "localhost";
        private List<int> rtcmMessageTypes = new List<int>();
        /// <summary>
        /// Stays MinValue until a GGA sentence with a parseable time arrives.
        /// </summary>
        private DateTime utcTime = DateTime.MinValue;
        private PositionMode positionMode = PositionMode.NoPosition;
        private PositionService primaryService = PositionService.Unknown;
        /// <summary>
        /// Values last read for one service; they are set through Update, so a change event fires
        /// only when a value actually differs.
        /// </summary>
        private string hdopMask, pdopMask, vdopMask, maxAge, maxAgeIono, maxRange, snrMin;
        /// <summary>
        /// Null until Initialise runs with a host set; once started, it is never replaced.
        /// </summary>
        private Thread reader;

        public event PropertyChangedEventHandler PropertyChanged;

        public static Algorithms Instance
        {
            get { return instance; }
        }

        public void SetHost(HostObject hostObject)
        {
            host = hostObject;
        }

        /// <summary>
        /// Loads the stored RTCM message types and starts reading the engine's GGA output on the
        /// service machine. False when the engine has no ini file.
        /// </summary>
        public bool Initialise(string machine)
        {
            // A null or empty machine keeps the machine used before, which starts as localhost.
            if (!string.IsNullOrEmpty(machine))
                serviceMachine = machine;
            rtcmMessageTypes = new List<int>();
            // The list is rebuilt from the stored text: "1005, 1077,,x" becomes [1005, 1077],
            // because empty entries are removed and items that are not numbers are skipped.
            foreach (string item in Ini.ReadValue(generalSection, "rtcmtypes").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int type;
                if (int.TryParse(item.Trim(), out type))
                    rtcmMessageTypes.Add(type);
            }
            // The reader == null check stops repeat calls from starting a second thread, so a
            // later call with a different machine does not move the reader.
            if (host != null && reader == null)
            {
                int port = host.GetPort(DeviceType.RTMFVC.ToString(), DevicePort.GGA.ToString());
                reader = new Thread(() => ReadSolution(serviceMachine, port)) { IsBackground = true, Name = "Algorithms GGA" };
                reader.Start();
            }
            // Reports only whether the ini file exists; the reader has already been started either
            // way.
            return HasIniFile();
        }

        /// <summary>
        /// Drops the cached ini values and restarts the engine so that it reads its ini file again.
        /// </summary>
        public void ReloadIniFile()
        {
            // The cache is cleared first, so the next reads see the file as it was last written.
            CachedIniFile cached = Ini as CachedIniFile;
            if (cached != null)
                cached.ClearCache();
            try
            {
                ServiceTask engine = new ServiceTask(engineService, serviceMachine);
                // The engine is stopped and then started again, with up to 20 s allowed for each
                // step.
                engine.EnsureStopped(TimeSpan.FromSeconds(20));
                engine.EnsureStarted(TimeSpan.FromSeconds(20));
            }
            catch (Exception ex)
            {
                // A failed restart is logged and not rethrown; the cache has already been cleared
                // by then.
                AddInUI.LogEvent("Unable to restart the algorithms engine", ex.Message, EventType.Error);
            }
        }

        public bool HasIniFile()
        {
            return File.Exists(AlgorithmsINI.INILocation);
        }

        #region RTCM and inputs
        public List<int> RTCMMessageTypes
        {
            get { return rtcmMessageTypes; }
        }

        /// <summary>
        /// Stores the requested RTCM message types in the ini file; true when they changed.
        /// </summary>
        public bool SetRTCMMessageTypes(List<int> types, bool reload = true)
        {
            // The list is copied so later changes by the caller do not alter the stored types;
            // null is stored as an empty list.
            List<int> newTypes = types == null ? new List<int>() : new List<int>(types);
            // The comparison keeps order, so [1005, 1077] and [1077, 1005] count as a change and
            // are written.
            if (newTypes.SequenceEqual(rtcmMessageTypes))
                return false;
            rtcmMessageTypes = newTypes;
            // The types are stored as comma-separated text, for example "1005,1077", which
            // Initialise parses back.
            Ini.WriteValue(generalSection, "rtcmtypes", string.Join(",", newTypes));
            RaisePropertyChanged("RTCMMessageTypes");
            if (reload)
                ReloadIniFile();
            return true;
        }

        /// <summary>
        /// External input n is the engine's external RTCM stream n.
        /// </summary>
        public void SetExternalInput(int number, bool enable, bool restartAlgorithms)
        {
            AlgorithmsINI.SetXRTCMEnableState(number, enable);
            if (restartAlgorithms)
                ReloadIniFile();
        }

        public bool GetXRTCMEnabled(int number)
        {
            return AlgorithmsINI.GetXRTCMEnableState(number);
        }

        public XRTCMType GetXRTCMStreamType(int number)
        {
            return AlgorithmsINI.GetXRTCMStreamType(number);
        }

        public void SetXRTCMStreamType(int number, XRTCMType type)
        {
            AlgorithmsINI.SetXRTCMStreamType(number, type);
        }

        public bool HasHF
        {
            // Only the exact text "1" counts as enabled; an empty or any other value reads as
            // false.
            get { return Ini.ReadValue(hfInput, "enabled") == "1"; }
        }

        public bool HasUHF
        {
            get { return Ini.ReadValue(uhfInput, "enabled") == "1"; }
        }

        public bool HasIALA
        {
            get { return Ini.ReadValue(ialaInput, "enabled") == "1"; }
        }

        public void SetHFEnableState(bool reload, bool state)
        {
            AlgorithmsINI.SetHFEnableState(state);
            InputChanged("HasHF", reload);
        }

        public void SetUHFEnableState(bool reload, bool state)
        {
            AlgorithmsINI.SetUHFEnableState(state);
            InputChanged("HasUHF", reload);
        }

        public void SetIALAEnableState(bool reload, bool state)
        {
            AlgorithmsINI.SetIALAEnableState(state);
            InputChanged("HasIALA", reload);
        }

        private void InputChanged(string property, bool reload)
        {
            RaisePropertyChanged(property);
            if (reload)
                ReloadIniFile();
        }
        #endregion

        #region Services and masks
        /// <summary>
        /// The services whose FIX section is enabled.
        /// </summary>
        public List<PositionService> EnabledServices
        {
            get
            {
                List<PositionService> services = new List<PositionService>();
                foreach (KeyValuePair<PositionService, string> fix in AlgorithmsINI.FixServices)
                {
                    // Only entries whose section starts with "FIX_" are checked; a service listed
                    // twice is added once, in the order FixServices gives.
                    if (fix.Value.StartsWith("FIX_") && !services.Contains(fix.Key) && Ini.ReadValue(fix.Value, "enabled") == "1")
                        services.Add(fix.Key);
                }
                return services;
            }
        }

        /// <summary>
        /// The descriptions of the enabled services, one per line.
        /// </summary>
        public string GetEnableState()
        {
            return string.Join("\n", EnabledServices.Select(s => AlgorithmsINI.ServiceDescriptions[s]));
        }

        /// <summary>
        /// The PPP service the engine's PPP fix runs (Unknown when that fix is off).
        /// </summary>
        public PositionService PPPService
        {
            get
            {
                // While the PPP fix is off, this returns Unknown whatever service is stored.
                if (Ini.ReadValue(pppSection, "enabled") != "1")
                    return PositionService.Unknown;
                PositionService service;
                // A stored value that is empty or not a PositionService name reads as Apex.
                return Enum.TryParse(Ini.ReadValue(pppSection, "service"), out service) ? service : PositionService.Apex;
            }
            set
            {
                // This only writes the service name; it neither enables the section nor restarts
                // the engine. ReconfigureServiceStates does the restart.
                Ini.WriteValue(pppSection, "service", value.ToString());
                RaisePropertyChanged("PPPService");
            }
        }

        /// <summary>
        /// Lets the engine take up the PPP service chosen.
        /// </summary>
        public void ReconfigureServiceStates()
        {
            ReloadIniFile();
            RaisePropertyChanged("EnabledServices");
        }

        public string GetElevationMask(PositionService service)
        {
            return FixValue(service, "elmask");
        }

        public void SetElevationMask(bool reload, PositionService service, string mask)
        {
            string section;
            // A service with no FIX section is ignored and nothing is written.
            if (!AlgorithmsINI.FixServices.TryGetValue(service, out section))
                return;
            Ini.WriteValue(section, "elmask", mask);
            if (reload)
                ReloadIniFile();
        }

        public string GetHDOPMask(PositionService service) { return FixValue(service, "hdop"); }
        public string GetPDOPMask(PositionService service) { return FixValue(service, "pdop"); }
        public string GetVDOPMask(PositionService service) { return FixValue(service, "vdop"); }

        public void SetDOPMasks(PositionService service, string hdop, string pdop, string vdop)
        {
            string section;
            if (!AlgorithmsINI.FixServices.TryGetValue(service, out section))
                return;
            Ini.WriteValue(section, "hdop", hdop);
            Ini.WriteValue(section, "pdop", pdop);
            Ini.WriteValue(section, "vdop", vdop);
        }

        public string HDOPMask { get { return hdopMask; } }
        public string PDOPMask { get { return pdopMask; } }
        public string VDOPMask { get { return vdopMask; } }

        /// <summary>
        /// Reads the DOP masks of the service into HDOPMask, PDOPMask and VDOPMask.
        /// </summary>
        public void UpdateCurrentDOPMasks(PositionService service)
        {
            // Each mask raises its own change event, and only when its value differs from the one
            // held.
            Update(ref hdopMask, GetHDOPMask(service), "HDOPMask");
            Update(ref pdopMask, GetPDOPMask(service), "PDOPMask");
            Update(ref vdopMask, GetVDOPMask(service), "VDOPMask");
        }

        public string MaxAge { get { return maxAge; } }
        public string MaxAgeIono { get { return maxAgeIono; } }
        public string MaxRange { get { return maxRange; } }
        public string SNRMin { get { return snrMin; } }

        /// <summary>
        /// Each Get call both returns the value and stores it in the matching property, raising
        /// that property's change event when the value differs.
        /// </summary>
        public string GetMaxAge(PositionService service) { return Update(ref maxAge, FixValue(service, "maxage"), "MaxAge"); }
        public string GetMaxAgeIono(PositionService service) { return Update(ref maxAgeIono, FixValue(service, "maxageiono"), "MaxAgeIono"); }
        public string GetMaxRange(PositionService service) { return Update(ref maxRange, FixValue(service, "maxrange"), "MaxRange"); }
        public string GetSNRMin(PositionService service) { return Update(ref snrMin, FixValue(service, "snrmin"), "SNRMin"); }

        private string FixValue(PositionService service, string key)
        {
            string section;
            // A service with no FIX section reads as empty text.
            return AlgorithmsINI.FixServices.TryGetValue(service, out section) ? Ini.ReadValue(section, key) : string.Empty;
        }
        #endregion

        #region Outputs
        /// <summary>
        /// The NMEA sentences of output n (its "fmt," coder option, as SetAlgorithmsOutput writes it).
        /// </summary>
        public List<string> GetOutput(int number)
        {
            // The number is appended to "OUTPUT_1", so number 2 reads section "OUTPUT_12".
            string section = "OUTPUT_1" + number.ToString();
            List<string> sentences = new List<string>();
            if (Ini.ReadValue(section, "enabled") != "1")
                return sentences;
            string format = Ini.ReadValue(section, "coderopt");
            // Example: coderopt "fmt,GGA RMC,5" gives "GGA RMC,5" after "fmt,", its first comma
            // field "GGA RMC", and the sentences ["GGA", "RMC"].
            if (format.StartsWith("fmt,"))
            {
                string list = format.Substring(4).Split(',')[0];
                sentences.AddRange(list.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return sentences;
        }

        /// <summary>
        /// The solution output n carries: "Best", "HF", "Diagn.", a service description, or empty
        /// when the output is off.
        /// </summary>
        public string GetAlgorithmsOutput(int number)
        {
            string section = "OUTPUT_1" + number.ToString();
            if (Ini.ReadValue(section, "enabled") != "1")
                return Ini.ReadValue("RAWDAT_" + (2 * number - 1), "enabled") == "1" ? "HF" : string.Empty;
            if (Ini.ReadValue(section, "coder") == "gpsrec")
                return "Diagn.";
            string events = Ini.ReadValue(section, "events");
            // "byfix" is checked before "selid", so an output with both keys reads as "Best".
            if (events.Contains("byfix"))
                return "Best";
            int pos = events.IndexOf("selid,");
            if (pos < 0)
                return string.Empty;
            // Everything after "selid," is taken and trimmed: "selid,3" gives "3", which is then
            // looked up as FIX_3. Any trailing text makes the lookup fail, giving empty text.
            string fix = events.Substring(pos + 6).Trim();
            // Fixes 1 and 2 are named here directly, without looking them up in FixServices.
            if (fix == "1")
                return "Std";
            if (fix == "2")
                return "Std+";
            foreach (KeyValuePair<PositionService, string> item in AlgorithmsINI.FixServices)
            {
                if (item.Value == "FIX_" + fix)
                    return AlgorithmsINI.ServiceDescriptions[item.Key];
            }
            return string.Empty;
        }
        #endregion

        #region Live solution
        public DateTime UTCTime
        {
            get { return utcTime; }
        }

        public PositionMode PositionMode
        {
            get { return positionMode; }
        }

        public PositionService PrimaryService
        {
            get { return primaryService; }
        }

        public string PrimaryServiceDescription
        {
            get
            {
                string description;
                // A service that has no description is shown by its enum name.
                return AlgorithmsINI.ServiceDescriptions.TryGetValue(primaryService, out description) ? description : primaryService.ToString();
            }
        }

        /// <summary>
        /// Reads the engine's GGA output, reconnecting every 5 s while it is not there.
        /// </summary>
        private void ReadSolution(string machine, int port)
        {
            while (true)
            {
                try
                {
                    // Each pass opens a new connection; ReadLine returns null when the engine
                    // closes it, which ends the pass.
                    using (TcpClient client = new TcpClient(machine, port))
                    using (StreamReader lines = new StreamReader(client.GetStream()))
                    {
                        string line;
                        while ((line = lines.ReadLine()) != null)
                            OnSentence(line);
                    }
                }
                catch (Exception)
                {
                }
                // The 5 s pause also follows a clean close. The loop never ends, but as a
                // background thread it does not keep the process alive.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Takes time, fix quality and the fix (differential station id = FIX section number) from a
        /// GGA sentence.
        /// </summary>
        public void OnSentence(string sentence)
        {
            // The checksum is dropped by cutting at '*' before the split, so the fields hold only
            // the sentence's own data.
            string[] fields = sentence.Split('*')[0].Split(',');
            // At least seven fields are needed to reach the fix quality at index 6. Any talker
            // prefix is accepted, because only the "GGA" ending is checked.
            if (fields.Length < 7 || !fields[0].EndsWith("GGA"))
                return;
            DateTime time;
            // Fractional seconds are cut off before parsing, so "123519.00" parses as 12:35:19
            // UTC. UTCTime's change event is raised on every valid time, even when the value is
            // the same.
            if (DateTime.TryParseExact(fields[1].Split('.')[0], "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
            {
                utcTime = time;
                RaisePropertyChanged("UTCTime");
            }
            PositionMode mode;
            switch (fields[6])
            {
                case "1": mode = PositionMode.StandAlone; break;
                case "2": mode = PositionMode.Differential; break;
                case "4": mode = PositionMode.RTK; break;
                case "5": mode = PositionMode.Float; break;
                case "9": mode = PositionMode.SBAS; break;
                case "0": mode = PositionMode.NoPosition; break;
                // Any other quality value, for example "3" or "6", is treated as Precise.
                default: mode = PositionMode.Precise; break;
            }
            if (mode != positionMode)
            {
                positionMode = mode;
                RaisePropertyChanged("PositionMode");
            }
            PositionService service = PositionService.Unknown;
            // Index 14 is the differential station ID, and it is present only when there are more
            // than 14 fields. Station "5" matches the service mapped to FIX_5; a missing or
            // unmatched ID gives Unknown.
            if (fields.Length > 14)
            {
                foreach (KeyValuePair<PositionService, string> fix in AlgorithmsINI.FixServices)
                {
                    int id;
                    // An ID that is not a number never matches, so the service stays Unknown.
                    if (int.TryParse(fields[14], out id) && fix.Value == "FIX_" + id)
                    {
                        service = fix.Key;
                        break;
                    }
                }
            }
            if (service != primaryService)
            {
                primaryService = service;
                RaisePropertyChanged("PrimaryService");
                // The description follows from the service, so both properties are raised
                // together.
                RaisePropertyChanged("PrimaryServiceDescription");
            }
        }
        #endregion

        private static IniFile Ini
        {
            // Every instance reads and writes the single shared ini object held by AlgorithmsINI.
            get { return AlgorithmsINI.TheINI; }
        }

        private string Update(ref string field, string value, string property)
        {
            // Strings are compared by value, so writing back the same text raises no event; the
            // new value is returned either way.
            if (field != value)
            {
                field = value;
                RaisePropertyChanged(property);
            }
            return value;
        }

        private void RaisePropertyChanged(string property)
        {
            // The handler is copied to a local so a subscriber leaving between the check and the
            // call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
