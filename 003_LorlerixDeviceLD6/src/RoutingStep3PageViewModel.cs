using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.HostViews;
using Lorlerix.Device.TTP;
using Lorlerix.Device.TTP.Code;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.LD6
{
    using TTP = Lorlerix.Device.TTP.TTP;

    /// <summary>
    /// A page within the routing wizard.
    /// </summary>
    public class RoutingStep3PageViewModel : RoutingWizardPageViewModelBase
    {
        /// <summary>
        /// Show the device type summary - i.e. GA513, SR, whatever the system is told about.
        /// </summary>
        private TextBox txt_type;

        /// <summary>
        /// Show the device port 
        /// </summary>
        private TextBox txt_port;

        /// <summary>
        /// The dual text wheel control used to select a device type, and the I/O type for the chosen device.
        /// </summary>
        private LD6LCDExtendedTextWheel selectedDevice;

        /// <summary>
        /// The current saved algorithms host view
        /// </summary>
        private AlgorithmsHostView currentDevice = null;

        /// <summary>
        /// The setup found on the COM port before it is changed by this page
        /// </summary>
        private COMSetup oldSetup;

        /// <summary>
        /// The routing configuration of the data sources
        /// </summary>
        private RoutingConfig routingConfig;

        /// <summary>
        /// Create a new page
        /// </summary>
        /// <param name="comSetup">The COM setup</param>
        /// <param name="routingConfig">The routing configuration of the data sources</param>
        /// <param name="pageIndex">User-displayable index of this page</param>
        public RoutingStep3PageViewModel(COMSetup comSetup, RoutingConfig routingConfig, string pageIndex)
            : base(comSetup, pageIndex)
        {
            txt_type = new TextBox();
            txt_type.Name = "txt_type";
            txt_port = new TextBox();
            txt_port.Name = "txt_port";

            selectedDevice = new LD6LCDExtendedTextWheel();
            // Two columns: column 0 holds the source, column 1 holds the data stream for that
            // source.
            selectedDevice.initialiseExtendedTextWheel(2);

            // Column changes are routed here so that the data column follows the chosen source.
            selectedDevice.SelectionChanged += ListItemChanged;

            // The first non-null entry in the algorithm list becomes currentDevice. If the list is
            // empty, it stays null.
            if (DeviceManager.Instance.AlgorithmLst.Count > 0)
            {
                foreach (AlgorithmsHostView a in DeviceManager.Instance.AlgorithmLst)
                {
                    currentDevice = a;
                    if (currentDevice != null) { break; }
                }
            }

            this.routingConfig = routingConfig;
        }

        public LD6LCDExtendedTextWheel SelectedDevice
        {
            get { return selectedDevice; }
            set { selectedDevice = value; }
        }

        /// <summary>
        /// Name displayed on this page
        /// </summary>
        public override string PageDisplayName
        {
            get { return "Select Source and Data"; }
        }

        public override void InitialiseStep()
        {
            // The page has no local action and never blocks Next on its own; SettingsAreValid does
            // the checking instead.
            LocalActionEnabled = false;
            LocalVetoNext = false;
        }

        /// <summary>
        /// Get a collection containing all possible devices options
        /// </summary>
        /// <returns>all the I/O options that are valid with the current software setup</returns>
        public ObservableCollection<TextWheelItem> GetDevicesList()
        {
            try
            {
                ObservableCollection<TextWheelItem> listItems;
                listItems = new ObservableCollection<TextWheelItem>();

                // Ports below Com9 always get the full source list; Com9 and higher get it only in
                // COMBINED or GNSS_MF mode, and otherwise offer the QC receiver entry alone.
                if (Settings.App.Mode == LD6Mode.COMBINED || this.COMSetup.COMPort < COMPorts.COM9 || Settings.App.Mode == LD6Mode.GNSS_MF)
                {
                    // The order of this array sets the order of the modules on the wheel, reversed
                    // by the inserts below. Module types not named here are never offered.
                    DeviceType[] checkTypes = { DeviceType.L_BAND, DeviceType.GNSSCARD, DeviceType.OEM615, DeviceType.MFCARD };
                    foreach (DeviceType t in checkTypes)
                    {
                        for (int i = 0; i < TTP.TheModules.Count; ++i)
                        {
                            if (TTP.TheModules[i].DeviceType == t)
                            {
                                string moduleName = null;
                                if (TTP.TheModules[i].DeviceType == DeviceType.GNSSCARD || TTP.TheModules[i].DeviceType == DeviceType.UBLOX_DF100_TCP)
                                {
                                    moduleName = "GNSS";
                                }
                                else if (TTP.TheModules[i].DeviceType == DeviceType.MFCARD)
                                {
                                    moduleName = "MF";
                                }
                                else
                                {
                                    moduleName = TTP.TheModules[i].DeviceType.ToString();
                                }
                                // Insert(0) reverses the order, so the final list reads Gyro In,
                                // Ext RTCM 2, Ext RTCM 1, then the modules last-found-first. The
                                // last entry is the first module found for the first type in
                                // checkTypes. With no modules present, it is Ext RTCM 1.
                                listItems.Insert(0, new TextWheelItem(moduleName.Replace(" ", ""), TTP.TheModules[i].DeviceType));
                            }
                        }
                    }

                    listItems.Insert(0, new TextWheelItem("Ext RTCM 1", "Ext RTCM 1"));
                    listItems.Insert(0, new TextWheelItem("Ext RTCM 2", "Ext RTCM 2"));
                    listItems.Insert(0, new TextWheelItem("Gyro In", "Gyro Input"));
                }
                else
                {
                    //If we have a QC Reciever
                    listItems.Insert(0, new TextWheelItem("Verify QC", "Verify QC"));
                }
                return listItems;
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught Exception", e.ToString(), EventType.FATAL);
                // A null return is not checked by SetSelectedItem; there devices.Count throws and
                // is caught by that method's own handler.
                return null;
            }

        }

        private ObservableCollection<TextWheelItem> GetGnssIoList()
        {
            return new ObservableCollection<TextWheelItem>
                       {
                           new TextWheelItem("NMEAa"),
                           new TextWheelItem("NMEAb"),
                           new TextWheelItem("NMEAc"),
                           new TextWheelItem("Raw")
                       };
        }

        private ObservableCollection<TextWheelItem> GetLbandIoList()
        {
            return new ObservableCollection<TextWheelItem>
                       {
                           new TextWheelItem("RTCMa"),
                           new TextWheelItem("RTCMb"),
                           new TextWheelItem("Config")
                       };
        }

        private ObservableCollection<TextWheelItem> GetVerifyQCList()
        {
            return new ObservableCollection<TextWheelItem>
            {
                new TextWheelItem("N/A")
            };
        }

        /// <summary>
        /// Finds which CPort is configured with the request device and port
        /// </summary>
        /// <param name="model">the device model</param>
        /// <param name="port">the device port</param>
        /// <returns>the com port if found, otherwise ignorePort</returns>
        private COMPorts FindConfiguredPort(DeviceModel model, DevicePort port, COMPorts ignorePort)
        {
            // Every port from Com1 to Com14 is scanned, not just the entries in TTP.TheComPorts.
            for (COMPorts cp = COMPorts.COM1; cp <= COMPorts.COM14; ++cp)
            {
                if (cp != ignorePort)
                {                    
                    DeviceModel currentModel = TTP.GetDeviceModelOnComPort(cp);
                    DevicePort currentPort = TTP.GetDevicePortOnComPort(cp);
                    if (currentModel == model && currentPort == port)
                    {
                        return cp;
                    }
                }
            }
            // Returning ignorePort means "no other port carries it". SettingsAreValid depends on
            // this, because it treats cp equal to the current port as no conflict.
            return ignorePort;
        }

        private ObservableCollection<TextWheelItem> GetGenericCardIoList()
        {
            return new ObservableCollection<TextWheelItem>
                       {
                           new TextWheelItem("RTCM"),
                           new TextWheelItem("Config")
                       };
        }

        private ObservableCollection<TextWheelItem> GetExtRtcm1InIoList()
        {
            return new ObservableCollection<TextWheelItem>
                       {
                           new TextWheelItem("Lorlerix", "XRtcm1")
                       };
        }

        private ObservableCollection<TextWheelItem> GetExtRtcm2InIoList()
        {
            return new ObservableCollection<TextWheelItem>
                       {
                           new TextWheelItem("Lorlerix", "XRtcm2")
                       };
        }

        private ObservableCollection<TextWheelItem> GetGyroInputIoList()
        {
            return new ObservableCollection<TextWheelItem>
                       {
                           new TextWheelItem("HDT/THS", "Head.")
                       };
        }

        /// <summary>
        /// Get the COM settings to be applied for a device and protocol
        /// </summary>
        public override void GetCOMSettings()
        {
            // These are reset first, so only a Gyro In choice leaves HasHeading set and no earlier
            // solution type carries over.
            COMSetup.SolutionType = SolutionType.NONE;
            COMSetup.HasHeading = false;
            // Keep a reference to the setup that was on the COM port before
            COMSetup.OldSetup = oldSetup;

            try
            {
                string selectedDeviceName = selectedDevice.GetCurrentValue(0).Name;

                // Modules carry their device type as value, all other sources a string
                if (selectedDevice.GetCurrentValue(0).Value is DeviceType)
                {
                     // Module entries store their DeviceType as the item value. Every other source
                     // stores a string, so this test separates the two kinds.
                     DeviceModel model = GetSelectedDeviceModel((DeviceType)selectedDevice.GetCurrentValue(0).Value);

                    int i = 0;
                    // The loop assumes a module with this model is present. If none is, indexing
                    // past the end throws, the handler logs it, and COMSetup keeps whatever was
                    // assigned before the throw.
                    for ( ; TTP.TheModules[i].DeviceModel != model; ) { ++i; }
                    COMSetup.DeviceType = TTP.TheModules[i].DeviceType;
                    COMSetup.DeviceModel = model;
                    COMSetup.DevicePort = GetSelectedDevicePort();

                    // Ensure these flags are cleared if the device type has changed
                    COMSetup.IsExtRtcm1 = false;
                    COMSetup.IsExtRtcm2 = false;
                }
                else if (selectedDeviceName == "Gyro In")
                {
                    COMSetup.HasHeading = true;
                }
                else if (selectedDeviceName == "Verify QC")
                {
                    // Nothing to set for the QC receiver
                }
                else if (selectedDeviceName == "Ext RTCM 1")
                {
                    // The two external RTCM flags are kept mutually exclusive.
                    COMSetup.IsExtRtcm1 = true;
                    COMSetup.IsExtRtcm2 = false;
                }
                else if (selectedDeviceName == "Ext RTCM 2")
                {
                    COMSetup.IsExtRtcm2 = true;
                    COMSetup.IsExtRtcm1 = false;
                }
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught Exception", e.ToString(), EventType.FATAL);
            }
        }

        /// <summary>
        /// Called before moving onto the next step. See whether the currently set source is OK.
        /// </summary>
        /// <returns></returns>
        public override bool SettingsAreValid()
        {
            // cp stays equal to the current port unless a clash is found. The comparison at the
            // end uses that to decide between accepting the page and showing the dialog.
            COMPorts cp = COMSetup.COMPort; // By default the selected comport is valid
            bool isBuiltIn = false;

            // Get the items representing the chosen device and I/O
            TextWheelItem selDevice = selectedDevice.GetCurrentValue(0);
            TextWheelItem selIO = selectedDevice.GetCurrentValue(1);

            // The source name is recorded whether or not validation passes.
            COMSetup.extRtcmSel = selDevice.Name;
            
            if( selDevice.Value is DeviceType )
            {
                DeviceModel model = GetSelectedDeviceModel((DeviceType)selDevice.Value);
                DevicePort port = GetSelectedDevicePort();

                // Put a check here to see if somewhere else is already configured for the chosen device module and protocol
                DataSourceDeviceConfig device = routingConfig.FindDevice(model.ToString());
                DataSourceIOConfig io = device.FindSource(port.ToString());

                // Only streams marked ConfigurableOnce are checked for use on another port. All
                // other streams may be routed to several ports.
                if (io.ConfigurableOnce)
                {
                    cp = FindConfiguredPort(model, port, COMSetup.COMPort);
                }
            }
            else
            {
                // The string value of the item represents the item key within the data sources device node
                string selDeviceKey = selDevice.Value.ToString();
                string selIOKey = selIO.Value.ToString(); 

                // The device type is written to the setup here, during validation, so it applies
                // even when the check below fails.
                if (selDeviceKey == "Verify QC")
                {
                    COMSetup.DeviceType = DeviceType.QC_RECEIVER;
                }

                // Find the device
                DataSourceDeviceConfig device = routingConfig.FindDevice(selDeviceKey);
                if (device != null)
                {
                    DataSourceIOConfig io = device.FindSource(selIOKey);
                    if (io.ConfigurableOnce)
                    {
                        // Find another COM port that does this I/O type
                        DataPortMapping mapping = null;
                        // Only the first mapping registered for this data key is used to find its
                        // TCP port.
                        foreach (DataPortMapping dpm in DataPortMapping.PortMappings[selIOKey])
                        {
                            mapping = dpm;
                            break;
                        }
                        if (mapping != null)
                        {
                            // The loop keeps going after a match, so if several other ports share
                            // the TCP port, the last one in TTP.TheComPorts is reported.
                            for (int i = 0; i < TTP.TheComPorts.Count; ++i)
                            {
                                ComPort cp2 = TTP.TheComPorts[i];
                                if (cp2.CPort != COMSetup.COMPort && cp2.TCPPort == mapping.TcpPort)
                                {
                                    cp = cp2.CPort;
                                }
                            }
                        }
                    }
                }
            }
            
            if (cp != COMSetup.COMPort)
            {
                // If the selected ComPort is not valid then we need to tell the user
                string configMsg = "";
                if (!isBuiltIn)
                {
                    configMsg = string.Format("{0}: {1} is already configured on {2}", selDevice.Name, selIO.Name, cp.ToString());
                }
                else
                {
                    configMsg = string.Format("{0} is already configured on {1}", selDevice.Name, cp.ToString());
                }
                // Returning false after the dialog keeps the wizard on this page.
                DialogPage dlg = DialogPage.OKOnly("Data source already configured", configMsg);
                dlg.ShowDialog();
                return false;
            }


            return true;
        }

        /// <summary>
        /// Refreshes the text wheel with the source and data items of the current COM port
        /// </summary>
        public override void SetSelectedItem()
        {
            try
            {
                // Ensure the Device wheel does not have old COM names in it                                

                selectedDevice.ClearLists();                

                ObservableCollection<TextWheelItem> devices = GetDevicesList();

                // With no current routing found, the last list entry is preselected; see
                // GetDevicesList for which entry that is.
                int deviceIndex = devices.Count - 1; // start with the last entry by default

                string ioItemName = "";

                // By getting the same device model and port, it kills two birds - shows the user the currently selected options, and which ones
                // are matched to someone they've set as not configurable
                DeviceModel model = TTP.GetDeviceModelOnComPort(COMSetup.COMPort);
                DeviceType deviceType = TTP.GetDeviceOnComPort(COMSetup.COMPort);
                // Assume that both DevicePort, or a serial port and tcp-port are matched, taken from original VB6/WPF code.
                int tcpPort = TTP.TheComPorts[TTP.TheComPorts.GetIndex(COMSetup.COMPort)].TCPPort;

                // A device model on the port means a card module owns it. The other case is a
                // TCP-mapped stream, which is identified by its TCP port below.
                if (model != DeviceModel.None)
                {
                    deviceIndex = FindListEntryByDeviceType(deviceType, devices);
                    // oldSetup records the routing before this page changes it. GetCOMSettings
                    // later hands it on as COMSetup.OldSetup.
                    oldSetup = new COMSetup();
                    oldSetup.DeviceModel = model;
                    oldSetup.DeviceType = deviceType;
                    oldSetup.DevicePort = TTP.GetDevicePortOnComPort(COMSetup.COMPort);
                }
                else if (tcpPort > 0)
                {
                    // any string suffixed with a single numeral is a valid com-port data port mapping.
                    string corrUiName = "";
                    // Every mapping is scanned with no early exit. Once corrUiName is set it
                    // persists, so the device index is looked up again on each later entry.
                    foreach(IGrouping<string, DataPortMapping> map in DataPortMapping.PortMappings)
                    {
                        foreach (DataPortMapping portMap in map)
                        {
                            if (portMap.TcpPort == tcpPort)
                            {
                                int solutionNo;
                                if (portMap.Data.StartsWith("RTCM"))
                                {
                                    int rtcmNo;
                                    // The last character of the data key gives the stream number,
                                    // for example "RTCM2" gives 2. A key without a trailing digit
                                    // counts as stream 1.
                                    if (!int.TryParse(portMap.Data.Substring(portMap.Data.Length-1, 1), out rtcmNo))
                                    {
                                        rtcmNo = 1;
                                    }

                                    XRTCMType xType = AlgorithmsINI.GetXRTCMStreamType(rtcmNo);
                                                                    
                                    oldSetup = new COMSetup();
                                    oldSetup.DeviceType = DeviceType.TTFF_RTCM_TCPIP_SERVER_PORT3100;
                                    oldSetup.SolutionType = SolutionType.RTCM_IN;
                                    oldSetup.InputType = xType;
                                    oldSetup.IOSectionNo = rtcmNo;

                                    corrUiName = "RTCM In " + oldSetup.IOSectionNo.ToString();   
                                    // This name must match an item in the I/O list of the chosen
                                    // source for the preselection below to find it.
                                    ioItemName = (xType == XRTCMType.Lorlerix) ? "Lorlerix" : "3rd Party";
                                }
                                else if (portMap.Data == "Head.")
                                {
                                    ioItemName = "HDT/THS";
                                    oldSetup = new COMSetup();
                                    oldSetup.HasHeading = true;
                                
                                    corrUiName = "Gyro Input";
                                }
                                else if (portMap.Data == "XRtcm1")
                                {
                                    oldSetup = new COMSetup();
                                    oldSetup.IsExtRtcm1 = true;
                                    oldSetup.DeviceType = DeviceType.EXT_RTCM_IN;
                                    oldSetup.ExtRtcmType = eRTCMType.LORLERIX;
                                    corrUiName = "Ext RTCM 1";
                                    ioItemName = "Lorlerix";
                                }
                                else if (portMap.Data == "XRtcm2")
                                {
                                    oldSetup = new COMSetup();
                                    oldSetup.IsExtRtcm2 = true;
                                    oldSetup.DeviceType = DeviceType.EXT_RTCM_IN2;
                                    oldSetup.ExtRtcmType = eRTCMType.LORLERIX;
                                    corrUiName = "Ext RTCM 2";
                                    ioItemName = "Lorlerix";
                                }
                                else if (portMap.Data.StartsWith("VerifyQC"))
                                {
                                    int qcNo;
                                    if (!int.TryParse(portMap.Data.Substring(portMap.Data.Length - 1, 1), out qcNo))
                                    {
                                        qcNo = (int) COMSetup.COMPort - 9;
                                    }

                                    ioItemName = portMap.Data;
                                    oldSetup = new COMSetup();
                                }
                                else if (int.TryParse(portMap.Data.Substring(portMap.Data.Length - 1, 1), out solutionNo))
                                {
                                    ioItemName = "NMEA";
                                    oldSetup = new COMSetup();
                                    oldSetup.DeviceType = DeviceType.TTFF_RTCM_TCPIP_SERVER_PORT3100;
                                    oldSetup.SolutionType = SolutionType.OUT;
                                    oldSetup.IOSectionNo = solutionNo;

                                    corrUiName = "Solution " + oldSetup.IOSectionNo.ToString();                                    
                                }
                                else
                                {
                                    ioItemName = "N/A"; // This is what the original does - I guess the user can't really get themselves
                                                        // into this state - so just blank any odd ones out on startup.
                                }                                
                            }
                            if (corrUiName != string.Empty)
                            {
                                deviceIndex = FindListEntryByName(corrUiName, devices);
                            }
                        }
                    }
                }
                
                // The device column is set to 200 wide before loading; the data column gets 160
                // below.
                selectedDevice.resetWidth(200, 0); // device name next to model number
                // Populate the device list
                selectedDevice.loadList(devices, deviceIndex, 0, "Source");

                TextWheelItem selDevice = selectedDevice.GetCurrentValue(0);
                // From here on, devices holds the data options for the selected source, not the
                // source list.
                devices = GetIoOptionsForDevice(selDevice);                
                int itemIndex = GetInitialSelectionForDevice(selDevice);
                // Module sources with more than one data option have their data item preselected
                // from the device port mapped to this COM port's TCP port.
                if (devices.Count > 1 && deviceType != DeviceType.None)
                {
                    // Try and find the com port configured for the required model and port.
                    // For GNSS we need a special case to find the right port based
                    // on what's configured in the GNSS ini file.
                    int index = TTP.TheComPorts.GetIndex(COMSetup.COMPort);
                    DevicePort port;
                    if (index > -1)
                    {
                        port = DevicePort.None;
                        IEnumerable<DevicePortMapping> maps = DevicePortMapping.PortMappings[deviceType];
                        foreach(DevicePortMapping map in maps)
                        {
                            if (map.TcpPort == TTP.TheComPorts[index].TCPPort)
                            {
                                port = map.DevicePort;
                                break;
                            }
                        }
                    }
                    else
                    {
                        port = DevicePort.None;
                    }
                    
                    if (port != DevicePort.None)
                    {
                        // Port1 maps to NMEAa for GNSS, RTCMa for L-band, and RTCM for other
                        // cards. Port2 maps to Raw or RTCMb, Port3 to NMEAb, Port4 to NMEAc, and
                        // any other port to Config.
                        if (port == DevicePort.Port1)
                        {
                            if (deviceType == DeviceType.GNSSCARD || deviceType == DeviceType.UBLOX_DF100_TCP)
                            {
                                // FindListEntryByName falls back to index 0 when the name is
                                // missing from the list.
                                itemIndex = FindListEntryByName("NMEAa", devices);
                            }
                            else if (deviceType == DeviceType.L_BAND)
                            {
                                itemIndex = FindListEntryByName("RTCMa", devices);
                            }
                            else
                            {
                                itemIndex = FindListEntryByName("RTCM", devices);
                            }
                        }
                        else if (port == DevicePort.Port2)
                        {
                            if (deviceType == DeviceType.GNSSCARD || deviceType == DeviceType.UBLOX_DF100_TCP)
                            {
                                itemIndex = FindListEntryByName("Raw", devices);
                            }
                            else
                            {
                                itemIndex = FindListEntryByName("RTCMb", devices);
                            }
                        }
                        else if (port == DevicePort.Port3)
                        {
                            itemIndex = FindListEntryByName("NMEAb", devices);
                        }
                        else if (port == DevicePort.Port4)
                        {
                            itemIndex = FindListEntryByName("NMEAc", devices);
                        }
                        else
                        {
                            itemIndex = FindListEntryByName("Config", devices);
                        }
                    }

                }
                else if (devices.Count > 0 && !string.IsNullOrEmpty(ioItemName))
                {
                    // ioItemName is matched by substring, so "NMEA" picks NMEAa, the first NMEA
                    // entry.
                    itemIndex = FindListEntryByName(ioItemName, devices);
                }
                else
                {
                    // Reached when there is no module routing and no matched stream name; the
                    // first data item is used.
                    itemIndex = GetInitialSelectionForDevice(selDevice);
                }
                selectedDevice.resetWidth(160, 1);

                // Populate the I/O list
                selectedDevice.loadList(devices, itemIndex, 1, "Data");

                // select the device list
                selectedDevice.SetActiveList(0);
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught Exception", e.ToString(), EventType.FATAL);
            }
        }

        /// <summary>
        /// We are using a customized text wheel control which takes a semi-generic group of information.
        /// Most importantly this does include a generic value which will be stored internally, but not
        /// rendered on screen, so we can store an underlying value of whatever we want, either a string
        /// or an enum.
        /// </summary>
        /// <param name="deviceListSelection">device to find the options for, and the type of the value to put into that text wheel item</param>
        /// <returns>collection of text wheel items to display</returns>
        private ObservableCollection<TextWheelItem> GetIoOptionsForDevice(TextWheelItem deviceListSelection)
        {            
            if( deviceListSelection.Value is DeviceType )
            {
                DeviceType t = (DeviceType)deviceListSelection.Value;
                
                switch (t)
                {
                    case DeviceType.L_BAND:
                        return GetLbandIoList();
                    
                    case DeviceType.UBLOX_DF100_TCP:     // Self-implicit fall-through on first two, old behaviour.
                    case DeviceType.GNSSCARD:
                        return GetGnssIoList();

                    case DeviceType.QC_RECEIVER:
                       return GetVerifyQCList();

                    case DeviceType.EXT_RTCM_IN:
                       return GetExtRtcm1InIoList();

                    case DeviceType.EXT_RTCM_IN2:
                       return GetExtRtcm2InIoList();

                    default:
                        return  GetGenericCardIoList();
                    
                }
            }
            else  // Must be a string - gyro input or positioning
            {
                string strVal = deviceListSelection.Value.ToString();
                switch (strVal)
                {
                    case "Gyro Input":
                        return GetGyroInputIoList();

                    case "Ext RTCM 1":
                        return GetExtRtcm1InIoList();

                    case "Ext RTCM 2":
                        return GetExtRtcm2InIoList();

                    // Unknown string values fall back to the QC option list rather than throwing.
                    default:
                        // Every other string source, including "Verify QC", gets the single N/A
                        // option.
                        return GetVerifyQCList();
                }
            }
        }

        private int GetInitialSelectionForDevice(TextWheelItem deviceListSelection)
        {
            // The first data item is always preselected, whatever the source.
            return 0;
        }

        // Covers The Source and Data Options selection changed events
        private void ListItemChanged(object sender, LD6LCDExtendedTextWheelSelectionChangedEventArgs e)
        {
            // Only want the SourceDataOptions selection changed event
            if (e.ListIndex == 0)
            {
                // Changing the source resets the data column to its first option, replacing any
                // earlier data choice.
                TextWheelItem selDevice = selectedDevice.GetCurrentValue(0);
                ObservableCollection<TextWheelItem> list = GetIoOptionsForDevice(selDevice);
                int itemIndex = GetInitialSelectionForDevice(selDevice);

                // Replace the data items with the new values                 
                selectedDevice.replaceList(list, itemIndex, 1, "Data");
            }
        }

        /// <summary>
        /// Sets the device model type based on the device type selected by the user.
        /// </summary>
        /// <param name="devType">user selected device type</param>
        /// <returns></returns>
        private DeviceModel GetSelectedDeviceModel(DeviceType devType)
        {
            // This is only doing boilerplate stuff to check for specific devices.
            switch (devType)
            {
                case DeviceType.GNSSCARD:
                    {
                        return DeviceModel.M800_GNSS;
                    }

                case DeviceType.MFCARD:
                    {
                        return DeviceModel.M800_MARINE;
                    }

                case DeviceType.L_BAND:
                    {
                        return DeviceModel.M800_LBAND;
                    }

                case DeviceType.OEM615:
                    {
                        return DeviceModel.M900;
                    }

                default:
                    {
                        return DeviceModel.QC_RECEIVER;
                    }
            }
        }

        /// <summary>
        /// Return the selected device port based on the user selection of the data item.
        /// </summary>
        /// <returns>the device port matching the selected data item</returns>
        private DevicePort GetSelectedDevicePort()
        {
            string port = selectedDevice.GetCurrentValue(1).Name;
            if (port.Equals("NMEA") || port.StartsWith("RTCM") || port.Equals("NMEAa"))
            {
                // "RTCM" and "RTCMa" give Port1, and only "RTCMb" gives Port2.
                return (port == "RTCMb") ? DevicePort.Port2 : DevicePort.Port1;
            }
            else if (port.Contains("Raw"))
            {
                return DevicePort.Port2;
            }
            else if (port.Equals("NMEAb"))
            {
                return DevicePort.Port3;
            }
            else if (port.Equals("NMEAc"))
            {
                return DevicePort.Port4;
            }
            // Any other name, such as "Config", must match a DevicePort member ignoring case.
            // Otherwise Enum.Parse throws ArgumentException.
            return (DevicePort)Enum.Parse(typeof(DevicePort), port, true);
        }

        // This one does text matching against the list with the .Contains(string)
        private int FindListEntryByName(string listitem, ObservableCollection<TextWheelItem> list)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                // This is a substring match, so the first item whose name contains the text wins.
                // For example, "RTCM" matches "RTCMa" before any later exact "RTCM" item.
                if (list[i].Name.ToString().Contains(listitem))
                {
                    return i;
                }
            }
            // A miss returns 0, not -1, so callers cannot tell "not found" from the first item.
            return 0;
        }

        // This one does enum comparison against the device type stored as the item value.
        private int FindListEntryByDeviceType(DeviceType deviceType, ObservableCollection<TextWheelItem> list)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].Value is DeviceType && (DeviceType)list[i].Value == deviceType)
                {
                    return i;
                }
            }
            // A miss returns 0, the first list entry, which is Gyro In when GetDevicesList built
            // the full list.
            return 0;
        }
    }

}
