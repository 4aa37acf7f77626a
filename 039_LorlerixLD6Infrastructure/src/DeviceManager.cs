/*
 * Finds and starts device, menu and algorithms add-ins through the System.AddIn pipeline, matches
 * device add-ins to the modules fitted in the unit, and collects the firmware details each device
 * add-in reports. A single shared instance holds the paths, the loaded host views and the reported
 * module information. LoadAddins refreshes the pipeline store under the application folder, drops
 * unwanted or duplicate tokens, activates each remaining token and raises AddinFound or
 * AddinMissing per device type. Once both the GNSS1 and LBAND modules have reported, the collected
 * details are written to the current firmware versions file.
 */
using System;
using System.AddIn.Hosting;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.Device.HostViews;
using Lorlerix.Utils;

namespace Lorlerix.LD6.Infrastructure
{
    public class DeviceManager
    {
        /// <summary>
        /// Receives the manager and a device type string; AddinFound is raised for each type an
        /// add-in serves, and AddinMissing for each listed type that none serves.
        /// </summary>
        public delegate void AddinHandler(DeviceManager devman, string deviceType);
		public event AddinHandler AddinFound;
		public event AddinHandler AddinMissing;
        /// <summary>
        /// Fixed negative slot numbers; a host view carrying one sorts, in LoadAddins, ahead of
        /// every view whose slot is zero or more.
        /// </summary>
        public const int LD6Slot = -1;
        public const int AlgorithmsSlot = -2;
        public const int HintsSlot = -3;

        /// <summary>
        /// Holds whichever host view LoadAddins activated last.
        /// </summary>
        DeviceHostView addin;
        private System.Collections.ObjectModel.Collection<AddInToken> addInTokens;
        private List<DeviceHostView> deviceLst = new List<DeviceHostView>();
        private DeviceHostView currentDevice = null;
        private static DeviceManager instance = new DeviceManager();

        private static double minFontSizeInMM = 3.5;
        private static double smallButtonWidthHeightInMM = 15;
        private static double largeButtonWidthHeightInMM = 22;
        private string appPath;
        private string mmiConfigPath;
        private string configRootPath;

        /// <summary>
        /// Host views whose Type is "MenuItem"; their Slot is not set here, so they keep the order
        /// by slot reported by the add-in.
        /// </summary>
        private List<DeviceHostView> menuLst = new List<DeviceHostView>();
        private List<AlgorithmsHostView> algorithmLst = new List<AlgorithmsHostView>();
        /// <summary>
        /// Latest module information per device type, filled by addin_ModuleInformationChanged and
        /// written out by SaveCardDetails.
        /// </summary>
        private Dictionary<string, IModuleInformation> moduleInfoDict = new Dictionary<string, IModuleInformation>();
        private bool gotLBANDFirmwareDetails;
        private bool gotGNSSFirmwareDetails;

		static DeviceManager()
		{
        		// The static field initializer runs before this body, so Instance is already built
        		// when it is used below.
        		string strExeFilePath = Assembly.GetEntryAssembly().Location;
			Instance.appPath = Path.GetDirectoryName(strExeFilePath);
            Instance.configRootPath = "d:\\Lorlerix";
            instance.mmiConfigPath = LD6Paths.MMIConfigPath;
            Trace.WriteLine(string.Format("LD6 path setup:\n\tApp path: '{0}'\n\tConfig path: '{1}'\n\tMMI config path: {2}\n\tCommon config: {3}", Instance.appPath, Instance.configRootPath, Instance.MMIConfigPath, Instance.CommonConfigPath));
		}

		[LoaderOptimization(LoaderOptimization.SingleDomain)]
		public void LoadAddins(AppDomain domain, List<List<string>> currentModuleLst)
		{
			try
			{
                Trace.WriteLine("current dir: "+Environment.CurrentDirectory.ToString());
			    AddInStore.Update(AppPath);
			}
			catch (InvalidPipelineStoreException ex)
			{
                string s = " - No write access to folder " + Environment.CurrentDirectory;
                Trace.WriteLine(ex.Message + s);
			}
			catch (AddInSegmentDirectoryNotFoundException ex)
			{
                Trace.WriteLine("asdfe: " + ex.ToString());
                try
                {
                    AddInStore.Update(AppPath);
                }
                catch (Exception ex2)
                {
                    Trace.WriteLine("ex: " + ex2.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ex: " + ex.ToString());
            }

			try
			{
				// Failures here are only traced, so activation goes on with whatever add-ins the
				// store already lists.
				AddInStore.UpdateAddIns(appPath);
			}

			catch (InvalidPipelineStoreException ex)
			{
                string s = " - no write access to folder " + appPath ;
                Trace.WriteLine(ex.Message + s);
			}

			catch (Exception ex)
			{
                Trace.WriteLine(ex.ToString());
			}
            addInTokens = AddInStore.FindAddIns(typeof (DeviceHostView), AppPath);
            deviceLst = new List<DeviceHostView>();
            menuLst = new List<DeviceHostView>();
            // Tokens named "Algorithms" and one of each same-named group are removed before any
            // token is activated.
            addInTokens = RemoveOldPlugIns(addInTokens);
            Dictionary<string, bool> addInStatus = new Dictionary<string, bool>();

            // Each module entry is read as [0] model, [1] slot text, [2] device type; every type
            // starts out unserved, and a type listed twice gets one entry.
            foreach (List<string> l in currentModuleLst)
            {
                addInStatus[l[2]] = false;
            }


            foreach (AddInToken Addin in addInTokens)
            {
                addin = Addin.Activate<DeviceHostView>(domain);
                DeviceHostView hostView = addin;
                // Tokens of any Type other than "DeviceItem" or "MenuItem" are activated but kept
                // in neither list.
                if (hostView.Type == "DeviceItem")
                {
                    for (int i = 0; i < currentModuleLst.Count; i++)
                    {
                        // An add-in runs as one instance, so it serves the first fitted module of
                        // its model; a second module of that model is left unserved and its type is
                        // reported missing unless another add-in serves it.
                        if (addin.Model == currentModuleLst[i][0])
                        {
                            try
                            {
                                int slot;
                                // The first four characters are skipped and the rest is parsed, so
                                // "ABCD5" gives slot 5; text that is not a number leaves slot 0,
                                // and text shorter than four characters throws, which is logged
                                // before the next module entry is tried.
                                int.TryParse(currentModuleLst[i][1].Substring(4), out slot);
                                hostView.Slot = slot;
                                hostView.DevType = currentModuleLst[i][2].ToString();
                                deviceLst.Add(hostView);
                                addInStatus[hostView.DevType] = true;
                                FireEvent(AddinFound, hostView.DevType);
                                break;
                            }
                            catch (Exception ex)
                            {
                                var eventReport = new EventReport("Caught Exception", EventType.Debug, "System", ex.Message);
                           	    EventLogger.TheEventLog.Add(eventReport);
                            }
                       }
                    }
                }
                else if (hostView.Type == "MenuItem")
                {
                    menuLst.Add(hostView);
                }
            }
            // A type is reported missing only after every token has been tried, so AddinFound
            // events all come before the AddinMissing ones.
            foreach (string key in addInStatus.Keys)
            {
                if (addInStatus[key] == false)
                {
                    FireEvent(AddinMissing, key);
                }
            }
            // Both lists are ordered by ascending slot, so a module in slot 2 comes before one in
            // slot 5 whatever order the tokens were found in.
            deviceLst.Sort(delegate(DeviceHostView p1, DeviceHostView p2) { return p1.Slot.CompareTo(p2.Slot); });
            menuLst.Sort(delegate(DeviceHostView p1, DeviceHostView p2) { return p1.Slot.CompareTo(p2.Slot); });
        
            // stuff to get firmware reports

            foreach (DeviceHostView dhv in Instance.DeviceLst)
            {
                // Each call to LoadAddins builds fresh lists and subscribes the new views through
                // the shared Instance.
                dhv.ModuleInformationChanged += new EventHandler(addin_ModuleInformationChanged);
            }
		}

        [LoaderOptimization(LoaderOptimization.SingleDomain)]
        public void LoadAlgorithmsAddin(AppDomain domain)
		{
            try
            {
                Trace.WriteLine("current dir: " + Environment.CurrentDirectory.ToString());
                AddInStore.Update(AppPath);
            }
            catch (InvalidPipelineStoreException ex)
            {
                string s = " - No write access to folder " + Environment.CurrentDirectory;
                Trace.WriteLine(ex.Message + s);
            }
            catch (AddInSegmentDirectoryNotFoundException ex)
            {
                Trace.WriteLine("asdfe: " + ex.ToString());
                try
                {
                    AddInStore.Update(AppPath);
                }
                catch (Exception ex2)
                {
                    Trace.WriteLine("ex: " + ex2.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ex: " + ex.ToString());
            }

            try
            {
                AddInStore.UpdateAddIns(appPath);
            }

            catch (InvalidPipelineStoreException ex)
            {
                string s = " - no write access to folder " + appPath;
                Trace.WriteLine(ex.Message + s);
            }

            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            algorithmLst = new List<AlgorithmsHostView>();

            // Uses the application folder both as pipeline root and as the folder searched for
            // add-ins.
            System.Collections.ObjectModel.Collection<AddInToken> tokens = 
                AddInStore.FindAddIns(typeof(AlgorithmsHostView),
                                      appPath,
                                      appPath);

            // Only the first token found is activated; if activation throws, the error is
            // swallowed and neither AddinFound nor AddinMissing is raised.
            if (tokens.Count > 0)
            {
                try
                {
                    AlgorithmsHostView Addin = tokens[0].Activate<AlgorithmsHostView>(domain);
                    Addin.DevType = DeviceType.RTMFVC.ToString();
                    Addin.Slot = 7; // rtmfvc disk slot
                    algorithmLst.Add(Addin);
                    FireEvent(AddinFound, Addin.DevType);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                FireEvent(AddinMissing, DeviceType.RTMFVC.ToString());
            }
		}

        /// <summary>
        /// Works on the passed collection itself and returns that same collection, not a copy.
        /// </summary>
        public System.Collections.ObjectModel.Collection<AddInToken> RemoveOldPlugIns(System.Collections.ObjectModel.Collection<AddInToken> AddInTokens)
        {
            System.Collections.ObjectModel.Collection<AddInToken> badList = new System.Collections.ObjectModel.Collection<AddInToken>();
            try
            {
                foreach (AddInToken addin in AddInTokens)
                {
                    if (addin.Name == "Algorithms")
                    {
                        badList.Add(addin);
                    }

                    IEnumerable<AddInToken> matchingPluginNameCollection = AddInTokens.Where(token => token.Name == addin.Name);
                    if (matchingPluginNameCollection.Count() > 1)
                    {
                        AddInToken highestPlugin = null;
                        foreach (AddInToken token in matchingPluginNameCollection)
                        {
                            if (highestPlugin != null)
                            {
                                if (!versionIsGreater(token.Version.ToString(), highestPlugin.Version.ToString()))
                                {
                                    highestPlugin = token;
                                }
                            }
                            else
                            {
                                highestPlugin = token;
                            }
                        }
                        if (highestPlugin != null)
                        {
                            badList.Add(highestPlugin);
                        }
                    }
                }
                // Removal waits until the scan is over so the collection is not changed while it
                // is being enumerated; Distinct stops a token picked once per group member from
                // being removed twice.
                if (badList.Count > 0)
                {
                    foreach (AddInToken badtoken in badList.Distinct())
                    {
                        AddInTokens.Remove(badtoken);
                    }
                }
            }
            catch (Exception e)
            {
                EventReport eventReport = new EventReport("Caught exception", EventType.Debug, "System", e.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
            return AddInTokens;
        }

        /// <summary>
        /// Compares the dot-separated parts of p and p2 as integers from left to right and returns
        /// at the first part that differs: "1.2" against "1.10" gives false because 2 is less than
        /// 10. Equal versions give true. p2 needs at least as many parts as p, and every part must
        /// parse as an integer, or int.Parse or the indexing throws.
        /// </summary>
        public bool versionIsGreater(string p, string p2)
        {
            string[] p1array = p.Split('.');
            string[] p2array = p2.Split('.');
            for (int i = 0; i < p1array.Length; i++)
            {
                if (int.Parse(p1array[i]) > int.Parse(p2array[i]))
                {
                    return true;
                }
                if (int.Parse(p1array[i]) < int.Parse(p2array[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Matches the enum name against each loaded device's DevType without regard to case.
        /// </summary>
        public bool HaveType(DeviceType type)
        {
            string deviceType = type.ToString();
            foreach (DeviceHostView dev in deviceLst)
            {
                if (String.Compare(deviceType, dev.DevType, true) == 0)
                    return true;
            }
            return false;
        }
        public static DeviceManager Instance
        {
            get { return instance; }
        }

        public System.Collections.ObjectModel.Collection<AddInToken> AddInTokens
        {
            get { return addInTokens; }
            set { addInTokens = value; }
        }

        public List<DeviceHostView> DeviceLst
        {
            get { return deviceLst; }
            set { deviceLst = value; }
        }

        public List<DeviceHostView> MenuLst
        {
            get { return menuLst; }
            set { menuLst = value; }
        }

        public List<AlgorithmsHostView> AlgorithmLst
        {
            get { return algorithmLst; }
            set { algorithmLst = value; }
        }

        public DeviceHostView CurrentDevice
        {
            get { return currentDevice; }
            set { currentDevice = value; }
        }

		public string LD6ConfigPath
		{
			get { return configRootPath; }
		}

        public string MMIConfigPath
        {
            get { return mmiConfigPath; }
        }

		public string AppPath
		{
			get { return appPath; }
			set { appPath = value; }
		}

        /// <summary>
        /// When the MMI config folder is the application folder (compared ignoring case), that
        /// folder is also the common one; otherwise it is the "Common" folder under the config
        /// root.
        /// </summary>
        public string CommonConfigPath
        {
            get 
            {
                if (mmiConfigPath.ToLower() == appPath.ToLower())
                    return mmiConfigPath;
                return Path.Combine(configRootPath, "Common"); 
            }
        }

        /// <summary>
        /// These instance properties read and write static fields, so a value set through one
        /// instance is seen through any other.
        /// </summary>
        public double FontSize { get { return minFontSizeInMM; } set { minFontSizeInMM = value; } }
        public double SmallButtonSize { get { return smallButtonWidthHeightInMM; } set { smallButtonWidthHeightInMM = value; } }
        public double LargeButtonSize { get { return largeButtonWidthHeightInMM; } set { largeButtonWidthHeightInMM = value; } }

        void FireEvent(AddinHandler handler, string device)
        {
            // A null handler means no subscribers, and then nothing is raised.
            AddinHandler tmp = handler;
            if (tmp != null)
            {
                tmp(this, device);
            }
        }

        /// <summary>
        /// Counts distinct device types that have reported against loaded devices, so with no
        /// devices loaded and nothing reported it is already true.
        /// </summary>
        public bool AllFirmwareDetailsReceived { get { return (moduleInfoDict.Count == deviceLst.Count); } }

        void addin_ModuleInformationChanged(object sender, EventArgs e)
        {
            // A sender that is not a DeviceHostView is ignored.
            DeviceHostView hv = sender as DeviceHostView;
            if (hv != null)
            {
                IModuleInformation modInfo = hv.ModuleInfo;
                // A second report from the same device type replaces the first, so the dictionary
                // holds at most one entry per type.
                moduleInfoDict[hv.DevType] = modInfo;
                if (hv.DevType == DeviceType.GNSS1.ToString())
                {
                    gotGNSSFirmwareDetails = true;
                }
                if (hv.DevType == DeviceType.LBAND.ToString())
                {
                    gotLBANDFirmwareDetails = true;
                }
                var eventReport = new EventReport("Main Page", EventType.Status, string.Format("Got {0} of {1} modules: {2}", moduleInfoDict.Count, Instance.DeviceLst.Count, modInfo.DisplayName));
                EventLogger.TheEventLog.Add(eventReport);

                // The flags stay set after they first become true, so every later report from any
                // module saves the file again, each time with whatever modules have reported so
                // far.
                if (GotGNSSFirmwareDetails && GotLBANDFirmwareDetails)
                {
                    SaveCardDetails();
                }
            }
        }

        public bool GotGNSSFirmwareDetails { get { return gotGNSSFirmwareDetails; } set { gotGNSSFirmwareDetails = value; } }

        public bool GotLBANDFirmwareDetails { get { return gotLBANDFirmwareDetails; } set { gotLBANDFirmwareDetails = value; } }

        /// <summary>
        /// Writes one entry per reported device type, with its type, display name, firmware version
        /// and decoder version trimmed of surrounding spaces, to the file named by the firmware
        /// manager.
        /// </summary>
        private void SaveCardDetails()
        {
            string fileName = Firmware.FirmwareMgr.CurrentFirmwareVersionsFile;
            var eventReport = new EventReport("Main Page", EventType.Status, string.Format("SaveCardDetails to {0}", fileName));
            EventLogger.TheEventLog.Add(eventReport);
            Firmware.VersionInfoList vil = new Firmware.VersionInfoList();
            foreach (KeyValuePair<string, IModuleInformation> p in moduleInfoDict)
            {
                Firmware.VersionInfo vi = new Firmware.VersionInfo();
                vi.cardType = p.Key.Trim();
                vi.cardName = p.Value.DisplayName.Trim();
                vi.currentFirmwareVersion = p.Value.FirmwareVersion.Trim();
                vi.currentDecoderVersion = p.Value.DecoderVersion.Trim();
                vil.Add(vi);
            }
            vil.WriteToXmlFile(fileName);
        }
    }
}
