/*
 * Drives a four-page wizard that routes a serial COM port to a device or data output, with every
 * page sharing one COMSetup. Next asks the current page to validate and copy its choices into that
 * setup. On the last page the wizard shows a summary, checks whether the port already carries a
 * TCP mapping, and then sets DataReadyToSend. A 500 ms UI timer calls OnRoutingTick, which, while
 * DataReadyToSend is set, pushes the serial settings and TCP mapping to TTP and resets the wizard
 * to its first page once TTP reports all of them back. Cancel closes the wizard from the first
 * page and otherwise returns there.
 */
namespace Lorlerix.Device.LD6.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using Lorlerix.Device.Generic;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Device.HostViews;
    using Lorlerix.Device.TTP;
    using Lorlerix.LD6.Infrastructure;
    using Lorlerix.API;
    using Lorlerix.API.Logging;

    public class RoutingWizardViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Prefix for each page's index string; it must be set before Pages is first read, since
        /// CreatePages builds "baseIndex.1" to "baseIndex.4" from it.
        /// </summary>
        string baseIndex = "";

        RelayCommand _cancelCommand;
        COMSetup _comSetup;
        RoutingWizardPageViewModelBase _currentPage;
        RelayCommand _moveNextCommand;
        RelayCommand _movePreviousCommand;
        Collection<RoutingWizardPageViewModelBase> _pages;
        /// <summary>
        /// Backing field of DataReadyToSend; set it only through the property, so that the TTP
        /// heartbeat and the button states follow it.
        /// </summary>
        bool dataReadyToSend;
        /// <summary>
        /// First non-null entry of the device manager's algorithm list, or null; MoveToNextPage
        /// lets a solution or heading reuse a data port only when this is set.
        /// </summary>
        AlgorithmsHostView currentDevice;
        /// <summary>
        /// TCP port resolved for the current setup; 0 means not yet resolved, so OnRoutingTick
        /// looks it up again on each tick. ReturnToFirstPage puts it back to 0.
        /// </summary>
        int tcp = 0;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// baseIndex is stored before Pages[0] is read, because that read runs CreatePages, which
        /// builds page indexes from it. The timer registered here is removed again only in
        /// OnRequestClose.
        /// </summary>
        public RoutingWizardViewModel(string baseIndex)
        {
            _comSetup = new COMSetup();
            this.baseIndex = baseIndex; 
            this.CurrentPage = this.Pages[0];
            this.DataReadyToSend = false;

            IXMETRA.Timer.UI.FireEvery(new TimeSpan(0, 0, 0, 0, 500), OnRoutingTick);

            // Takes the first non-null algorithm host; if the list holds only nulls, currentDevice
            // stays null.
            if (DeviceManager.Instance.AlgorithmLst.Count > 0)
            {
                currentDevice = null;
                foreach (AlgorithmsHostView d in DeviceManager.Instance.AlgorithmLst)
                {
                    this.currentDevice = d;
                    if (currentDevice != null)
                        break;
                }
            }
        }

        #endregion // Constructor
        #region CancelCommand

        /// <summary>
        /// Created on first read and reused afterwards; it has no can-execute check.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(
                        () => CancelOrder());
                }

                return _cancelCommand;
            }
        }

        /// <summary>
        /// On the first page, cancelling drops the setup and closes the wizard; on any later page
        /// it only resets the setup and goes back to the first page.
        /// </summary>
        void CancelOrder()
        {
            if (IsOnFirstPage)
            {
                _comSetup = null;
                this.OnRequestClose();
                return;
            }

            this.ReturnToFirstPage();
        }

        #endregion // CancelCommand

        #region MovePreviousCommand

        public ICommand MovePreviousCommand
        {
            get
            {
                if (_movePreviousCommand == null)
                {
                    _movePreviousCommand = new RelayCommand(
                        () => this.MoveToPreviousPage(),
                        () => this.CanMoveToPreviousPage);
                }

                return _movePreviousCommand;
            }
        }

        bool CanMoveToPreviousPage
        {
            // CurrentPageIndex is -1 when no page is current, so Previous is allowed only from
            // index 1 upward.
            get { return 0 < this.CurrentPageIndex; }
        }

        void MoveToPreviousPage()
        {
            // Clearing DataReadyToSend first stops any pending routing in OnRoutingTick and turns
            // the TTP heartbeat back on.
            DataReadyToSend = false;
            if (this.CanMoveToPreviousPage)
                this.CurrentPage = this.Pages[this.CurrentPageIndex - 1];
        }

        #endregion // MovePreviousCommand

        #region CreateNewOrderCommand

        public ICommand MoveNextCommand
        {
            get
            {
                if (_moveNextCommand == null)
                {
                    _moveNextCommand = new RelayCommand(
                        () => this.MoveToNextPage(),
                        () => this.CanMoveToNextPage);
                }

                return _moveNextCommand;
            }
        }

        bool CanMoveToNextPage
        {
            // Next is never blocked at the command level; the button's enabled state comes from
            // NextEnabled instead.
            get { return true; }
        }

        void MoveToNextPage()
        {
            try
            {
                // Reading IsOnLastPage also copies the current page's settings into COMSetup.
                if (!IsOnLastPage)
                {

                    // A page that reports invalid settings keeps the wizard where it is; otherwise
                    // its choices go into COMSetup, and the next page can preselect from them
                    // before it becomes current.
                    if (!Pages[CurrentPageIndex].SettingsAreValid())
                        return;

                    Pages[CurrentPageIndex].GetCOMSettings();

                    Pages[CurrentPageIndex + 1].SetSelectedItem();
                    this.CurrentPage = this.Pages[this.CurrentPageIndex + 1];
                    DataReadyToSend = false;
                }
                else
                {
                    // Clearing DataReadyToSend keeps OnRoutingTick idle while the confirmation
                    // dialogs are open.
                    DataReadyToSend = false;

                    // ConfirmUserSettings returns a nullable result; only an explicit false stops
                    // here.
                    if (ConfirmUserSettings() == false)
                        return;

                    // A positive TCP port means the chosen COM port is already mapped; the
                    // searches below describe that mapping and decide whether it may be reused
                    // without asking.
                    int tcpPort = TTP.TheComPorts[TTP.TheComPorts.GetIndex(this.COMSetup.COMPort)].TCPPort;
                    Boolean InitialisePortPass = false, portInUse = true;
                    if (tcpPort > 0)
                    {

                        string port = "unknown";
                        // For device mappings, the port is described as "type, port", and reuse is
                        // allowed when the existing mapping belongs to the same device type as the
                        // new setup.
                        foreach (IGrouping<DeviceType, DevicePortMapping> typeGroup in DevicePortMapping.PortMappings)
                        {

                            foreach (DevicePortMapping devicePortMapping in typeGroup)
                            {
                                if (devicePortMapping.TcpPort == tcpPort)
                                {
                                    // Bit clunky but this if statement will allow the if statement just below to have the correct portion of it "true"

                                    if (devicePortMapping.DeviceType == this.COMSetup.DeviceType)
                                        InitialisePortPass = true;
                                    port = devicePortMapping.DeviceType.ToString() + ", " + devicePortMapping.DevicePort.ToString();
                                }
                            }
                        }

                        // No device mapping matched, so data outputs are searched. Reuse is
                        // allowed when a device is present and the setup is a solution whose
                        // section number appears in the data name, a heading whose name contains
                        // "Head.", or a VERIFY_QC device; a name starting with "VerifyQC" also
                        // passes.
                        if (port.Contains("unknown"))
                        {
                            foreach (IGrouping<string, DataPortMapping> typeGroup in DataPortMapping.PortMappings)
                            {
                                foreach (DataPortMapping dataPortMapping in typeGroup)
                                {
                                    if (dataPortMapping.TcpPort == tcpPort)
                                    {
                                        int index;
                                        if (!int.TryParse(dataPortMapping.Data.Substring(dataPortMapping.Data.Length - 1, 1), out index))
                                        {
                                            index = 1;
                                        }
                                        if (currentDevice != null)
                                        {
                                            
                                            if ((this.COMSetup.HasSolution && dataPortMapping.Data.Contains(this.COMSetup.IOSectionNo.ToString()))
                                                 || ((this.COMSetup.HasHeading && dataPortMapping.Data.Contains("Head.")) 
                                                 || this.COMSetup.DeviceType == DeviceType.VERIFY_QC))
                                                InitialisePortPass = true;
                                        }
                                        // Sets the text shown in the in-use dialog for heading and
                                        // external RTCM outputs; other data outputs leave the
                                        // description unchanged.
                                        if (dataPortMapping.Data.Contains("Head."))
                                        {
                                            port = "Gyro In: HDT/THS";
                                        }
                                        else if (dataPortMapping.Data.Contains("XRtcm1"))
                                        {
                                            port = "Ext RTCM 1: Lorlerix";
                                        }
                                        else if (dataPortMapping.Data.Contains("XRtcm2"))
                                        {
                                            port = "Ext RTCM 2: Lorlerix";
                                        }
                                        else if (dataPortMapping.Data.StartsWith("Verify QC".Replace(" ", string.Empty)))
                                        {
                                            InitialisePortPass = true;
                                        }
                                    }
                                }
                            }
                        }

                        // When reuse is not allowed, the user is asked to reset the port; only an
                        // explicit false, not a null result, returns the wizard to its first page.
                        if (InitialisePortPass == false)
                        {
                            var dialog = new DialogPage("This com port is already in use!", port + "\r\n\r\nReset port?");
                            dialog.ShowDialog();
                            if (dialog.DialogResult == false && dialog.DialogResult != null)
                            {
                                portInUse = false;
                                ReturnToFirstPage();
                                return;
                            }
                        }

                    }

                    // portInUse is still true whenever this line is reached, so the warning
                    // depends only on HasSolution. Accepting it starts routing; any other result
                    // returns to the first page.
                    if ((this.COMSetup.HasSolution && portInUse != false) == true)
                    {
                        var dialogBox = new DialogPage("This change requires a reset of the solutions output port and may lead to a loss of position data.");
                        dialogBox.ShowDialog();
                        if (dialogBox.DialogResult == true && dialogBox.DialogResult != null)
                        {
                            DataReadyToSend = true;
                        }
                        else
                            ReturnToFirstPage();
                    }
                    else
                        DataReadyToSend = true;


                    // ModelPropertyChanged relays a change of LocalActionEnabled as NextEnabled
                    // and PrevEnabled notifications, and with DataReadyToSend set both now
                    // evaluate false.
                    if (DataReadyToSend)
                    {
                        CurrentPage.LocalActionEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.ToString(), EventType.EXCEPTION);
            }
        }

        /// <summary>
        /// Builds the summary as five rows in fixed order: Port, Source, Data, Line, Rate. Each
        /// value is stored under keys[i] right after its key is added, so every branch must add
        /// exactly Source then Data to keep indexes 1 and 2 aligned. The dialog's nullable result
        /// is returned unchanged.
        /// </summary>
        bool? ConfirmUserSettings()
        {
            List<string> keys = new List<string>();
            Dictionary<string, object> data = new Dictionary<string, object>();

            keys.Add("Port");
            data[keys[0]] = COMSetup.COMPort;

            if (this.COMSetup.HasHeading)
            {
                keys.Add("Source");
                data[keys[1]] = "Gyro In";
                keys.Add("Data");
                data[keys[2]] = "HDT/THS";
            }
            else if (this.COMSetup.IsExtRtcm1)
            {
                keys.Add("Source");
                data[keys[1]] = "Ext RTCM 1";
                keys.Add("Data");
                data[keys[2]] = "Lorlerix";
            }
            else if (this.COMSetup.IsExtRtcm2)
            {
                keys.Add("Source");
                data[keys[1]] = "Ext RTCM 2";
                keys.Add("Data");
                data[keys[2]] = "Lorlerix";
            }
            else if (this.COMSetup.DeviceType == DeviceType.VERIFY_QC)
            {
                keys.Add("Source");
                data[keys[1]] = "Verify QC";
                keys.Add("Data");
                data[keys[2]] = LookupPortName();
            }
            else
            {
                keys.Add("Source");
				// MARINE_FEED is shown as "MF"; any other type uses its enum name.
				if (this.COMSetup.DeviceType == DeviceType.MARINE_FEED)
                    data[keys[1]] = "MF";
                else
                    data[keys[1]] = this.COMSetup.DeviceType.ToString();

                keys.Add("Data");
                data[keys[2]] = LookupPortName();
            }

            keys.Add("Line");
            // Any line state other than the three named ones is shown as "Unknown".
            switch (COMSetup.ComState)
            {
                case COMPortState.RS232:
                    data[keys[3]] = "RS232";
                    break;
                case COMPortState.RS422:
                    data[keys[3]] = "RS422";
                    break;
                case COMPortState.TRISTATE:
                    data[keys[3]] = "TRISTATE";
                    break;
                default:
                    data[keys[3]] = "Unknown";
                    break;
            }

            keys.Add("Rate");
            data[keys[4]] = GetComSummary();
            
            DataDictionaryDialogPage dialog = new DataDictionaryDialogPage("I/O Settings Summary", keys, data);
            dialog.ShowDialog();
            return dialog.DialogResult;
        }

        /// <summary>
        /// Builds text in the form "baud data/parity/stop" from enum names. It drops the first four
        /// characters of the baud, data-bit and stop-bit names and cuts parity to its first letter.
        /// A name shorter than four characters makes Substring throw.
        /// </summary>
        string GetComSummary()
        {
            string bits = this.COMSetup.BaudRate.ToString();
            bits = bits.Substring(4, bits.Length - 4);

            string dataBits = this.COMSetup.DataBits.ToString();
            dataBits = dataBits.Substring(4, dataBits.ToString().Length - 4);

            string parity = this.COMSetup.Parity.ToString();
            parity = parity.Substring(0, 1);

            string stopBits = this.COMSetup.StopBits.ToString();
            stopBits = stopBits.Substring(4, stopBits.Length - 4);


            return string.Format("{0} {1}/{2}/{3}", bits, dataBits, parity, stopBits);
        }

        /// <summary>
        /// CONFIG takes precedence over device type. For RTCM, PORT_0 is "RTCMa" and any other port
        /// is "RTCMb". For NMEA and NMEA_178, ports 0 to 3 give NMEAa, Raw, NMEAb and NMEAc, and
        /// any other port falls back to NMEAa. Unlisted types give "RTCM".
        /// </summary>
        string LookupPortName()
        {
            if (COMSetup.DevicePort == DevicePort.CONFIG)
                return "Config";

            switch (this.COMSetup.DeviceType)
            {
                case DeviceType.RTCM:
                    if (this.COMSetup.DevicePort == DevicePort.PORT_0)
                        return "RTCMa";
                    else
                        return "RTCMb";
                case DeviceType.NMEA:
                case DeviceType.NMEA_178:
                    if (this.COMSetup.DevicePort == DevicePort.PORT_0)
                        return "NMEAa";
                    if (this.COMSetup.DevicePort == DevicePort.PORT_1)
                        return "Raw";
                    if (this.COMSetup.DevicePort == DevicePort.PORT_2)
                        return "NMEAb";
                    if (this.COMSetup.DevicePort == DevicePort.PORT_3)
                        return "NMEAc";
                    return "NMEAa";
                case DeviceType.VERIFY_QC:
                    return "Verify QC";
                default:
                    return "RTCM";
            }
        }

        /// <summary>
        /// Returns true when list2 has no more items than list1 and every item of list1 occurs in
        /// list2. For example, list1 {a, a} with list2 {a, b} gives true, while list1 {a} with
        /// list2 {a, b} fails the count check.
        /// </summary>
        bool IsEqual(List<string> list1, List<string> list2)
        {
            if (list2.Count > list1.Count)
                return false;

            foreach (string item1 in list1)
            {
                if (!list2.Contains(item1))
                    return false;
            }
            return true;
        }

        #endregion // CreateNewOrderCommand

        #region HeartBeats

        /// <summary>
        /// Runs on every timer tick but acts only while DataReadyToSend is set. Each tick re-sends
        /// the line state and serial parameters, resolves the TCP port once, maps it, and compares
        /// TTP's view of the COM port with COMSetup. Routing ends only when all six values match,
        /// through ReturnToFirstPage, which clears DataReadyToSend.
        /// </summary>
        protected void OnRoutingTick()
        {
            if (DataReadyToSend)
            {
                try
                {
                    // If the previous routing used the CONFIG port and the device port or type has
                    // changed, config access for the old device type is withdrawn before the new
                    // mapping is applied.
                    if (COMSetup.OldSetup != null)
                    {
                        if (COMSetup.OldSetup.DevicePort == DevicePort.CONFIG)
                        {
                            if (COMSetup.OldSetup.DevicePort != COMSetup.DevicePort || COMSetup.OldSetup.DeviceType != COMSetup.DeviceType)
                                TTP.Instance.SetConfigAccess(COMSetup.OldSetup.DeviceType, false);
                        }
                    }

                    TTP.Instance.SetSerialLine(COMSetup.COMPort, COMSetup.ComState);

                    TTP.Instance.SetSerialExt(COMSetup.COMPort, COMSetup.BaudRate, COMSetup.DataBits, COMSetup.StopBits, COMSetup.Parity);

                    if (tcp == 0)
                    {
                        // Plain device routings take the TCP port of the device mapping whose
                        // DevicePort matches; if none matches, tcp stays 0 and the search repeats
                        // on the next tick.
                        if (COMSetup.HasSolution == false && COMSetup.HasHeading == false && COMSetup.IsExtRtcm1 == false 
                            && COMSetup.IsExtRtcm2 == false && COMSetup.DeviceType != DeviceType.VERIFY_QC)
                        {
                            IEnumerable<DevicePortMapping> mappings = DevicePortMapping.PortMappings[COMSetup.DeviceType];
                            

                            foreach (DevicePortMapping mapping in mappings)
                            {
                                if (mapping.DevicePort == COMSetup.DevicePort)
                                {

                                    tcp = mapping.TcpPort;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // Data outputs pick a section name, defaulting to "Head.", and
                                // take the first mapping's TcpPort. A solution uses "Out" or
                                // "RTCM" plus its section number, so IsSolution with IOSectionNo 2
                                // gives "Out2". VERIFY_QC counts from COM9, so COM9 gives
                                // "VerifyQC1".
                                string section = "Head.";
                                if (COMSetup.HasHeading)
                                {
                                    section = "Head.";
                                }
                                else if (COMSetup.HasSolution)
                                {
                                    section = (COMSetup.IsSolution ? "Out" : "RTCM") + COMSetup.IOSectionNo.ToString();
                                }
                                else if (COMSetup.DeviceType == DeviceType.VERIFY_QC)
                                {
                                    section = "VerifyQC" + ((int)COMSetup.COMPort - (int)COMPorts.COM9 + 1).ToString();
                                }
                                else if (COMSetup.IsExtRtcm1)
                                {
                                    section = "XRtcm1";
                                }
                                else if (COMSetup.IsExtRtcm2)
                                {
                                    section = "XRtcm2";
                                }
                                foreach (DataPortMapping mapping in DataPortMapping.PortMappings[section])
                                {
                                    tcp = mapping.TcpPort;
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                // tcp is assigned only after a successful lookup, so after an
                                // exception it is still 0 and the next tick tries again.
                                AddInUI.LogEvent("Caught exception", e.ToString(), EventType.EXCEPTION);
                            }
                        }
                    }
                    int comPortToIndexNumber = TTP.TheComPorts.GetIndex(COMSetup.COMPort);
                    // Only a port of at least four digits is mapped; an unresolved 0 gives "0" and
                    // skips mapping. Config access for the new device type is granted only
                    // together with a mapping.
                    if (tcp.ToString().Length >= 4)
                    {
                        TTP.Instance.SetSerialMapping(COMSetup.COMPort, tcp);
                        if (COMSetup.DevicePort == DevicePort.CONFIG)
                        {
                            TTP.Instance.SetConfigAccess(COMSetup.DeviceType, true);
                        }
                    }

                    bool hasState = false, hasBaud = false, hasData = false, hasStop = false, hasParity = false, hasPort = false;

                    // A negative index leaves all six checks false, so the wizard keeps waiting on
                    // later ticks.
                    if (comPortToIndexNumber > -1)
                    {
                        hasState = TTP.TheComPorts[comPortToIndexNumber].ComPortState == COMSetup.ComState;
                        hasBaud = TTP.TheComPorts[comPortToIndexNumber].BaudRate == COMSetup.BaudRate;
                        hasData = TTP.TheComPorts[comPortToIndexNumber].DataBits == COMSetup.DataBits;
                        hasStop = TTP.TheComPorts[comPortToIndexNumber].StopBits == COMSetup.StopBits;
                        hasParity = TTP.TheComPorts[comPortToIndexNumber].Parity == COMSetup.Parity;
                        hasPort = TTP.TheComPorts[comPortToIndexNumber].TCPPort == tcp;
                    }

                    if (hasState)
                    {
                        if (hasBaud)
                        {
                            if (hasData)
                            {
                                if (hasStop)
                                {
                                    if (hasParity)
                                    {
                                        if (hasPort)
                                        {
                                            ReturnToFirstPage();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // DataReadyToSend is left set after a failure, so the next tick repeats the
                    // whole sequence.
                    EventReport report = new EventReport("Caught Exception", EventType.EXCEPTION, "System", e.Message);
                    Lorlerix.API.Logging.EventLogger.TheEventLog.Add(report);
                }
            }
        }
        /// <summary>
        /// Event-handler form of the tick, which forwards to the parameterless overload.
        /// </summary>
        public void OnRoutingTick(object sender, EventArgs args)
        {
            OnRoutingTick();
        }
        #endregion void Heartbeats


        #region COMSetup

        /// <summary>
        /// Returns the virtual com port that will be sent to the com data buss, based on the user choice.
        /// </summary>
        public COMSetup COMSetup
        {
            get
            {
                return _comSetup;
            }
        }

        #endregion // COMSetup

        #region CurrentPage

        /// <summary>
        /// Returns or sets the currently displayed page.
        /// </summary>
        public RoutingWizardPageViewModelBase CurrentPage
        {
            get
            {
                return _currentPage;
            }
            // Setting the same page again does nothing; otherwise the old page is unmarked, the
            // new one is marked current, and bindings for the page and both end checks are
            // refreshed.
            private set
            {
                if (value == _currentPage)
                    return;

                if (_currentPage != null)
                    _currentPage.IsCurrentPage = false;

                _currentPage = value;

                if (_currentPage != null)
                    _currentPage.IsCurrentPage = true;

                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("IsOnLastPage");
                OnPropertyChanged("IsOnFirstPage");
            }
        }
        /// <summary>
        /// Reading this property also copies the current page's settings into COMSetup through
        /// GetCOMSettings.
        /// </summary>
        public bool IsOnLastPage
        {
            get
            {
                this.Pages[CurrentPageIndex].GetCOMSettings();
                return this.CurrentPageIndex == Pages.Count - 1;
            }
        }
        public bool IsOnFirstPage
        {
            get
            {
                return this.CurrentPageIndex == 0;
            }
        }
        public bool DataReadyToSend
        {
            get
            {
                return dataReadyToSend;
            }
            // The TTP heartbeat runs only while no routing is pending: setting this to true
            // disables it, and setting it to false enables it again.
            set
            {
                dataReadyToSend = value;
                TTP.Instance.EnableHeartbeat(!value);
                OnPropertyChanged("NextEnabled");
                OnPropertyChanged("PrevEnabled");
            }
        }
        /// <summary>
        /// Next is enabled only when the page does not veto it, no routing is pending, and the page
        /// has not started its local action.
        /// </summary>
        public bool NextEnabled
        {
            get
            {
                if (CurrentPage.LocalVetoNext) return false;
                
                return !DataReadyToSend && ((CurrentPage == null) || (!CurrentPage.LocalActionEnabled));
            }
        }
        public bool PrevEnabled
        {
            get
            {

                return CanMoveToPreviousPage && !DataReadyToSend && ((CurrentPage == null) || (!CurrentPage.LocalActionEnabled));
            }
        }
        #endregion // CurrentPage

        #region Pages

        /// <summary>
        /// Returns the collection of available pages.
        /// </summary>
        public Collection<RoutingWizardPageViewModelBase> Pages
        {
            // Pages are created lazily on first read, so the constructor's first access builds
            // them.
            get
            {
                if (_pages == null)
                    this.CreatePages();

                return _pages;
            }
        }

        #endregion // Pages

        #region RequestClose [event]

        /// <summary>
        /// Raised when this workspace should be removed from the UI.
        /// </summary>
        public event EventHandler RequestClose;

        #endregion // RequestClose [event]

        #region CreatePages

        /// <summary>
        /// Loads routing.cfg and builds the pages in display order Initial, Step3, Step1, Step2,
        /// indexed baseIndex.1 to baseIndex.4; Step3 and Step2 also receive the loaded config. Each
        /// page is subscribed to ModelPropertyChanged, and OnRequestClose removes those
        /// subscriptions.
        /// </summary>
        void CreatePages()
        {
            RoutingConfig config = IXMETRA.Utility.LoadFromXML<RoutingConfig>(RoutingConfigFilePath);

            _pages = new Collection<RoutingWizardPageViewModelBase>();

            int pageIndex = 1;
            RoutingWizardPageViewModelBase pageViewModel = new InitialPageViewModel(COMSetup, baseIndex + "." + pageIndex);
            pageViewModel.PropertyChanged += ModelPropertyChanged;
            _pages.Add(pageViewModel);
            ++pageIndex;

            pageViewModel = new RoutingStep3PageViewModel(COMSetup, config, baseIndex + "." + pageIndex);
            pageViewModel.PropertyChanged += ModelPropertyChanged;
            _pages.Add(pageViewModel);
            ++pageIndex;

            pageViewModel = new RoutingStep1PageViewModel(COMSetup, baseIndex + "." + pageIndex);
            pageViewModel.PropertyChanged += ModelPropertyChanged;
            _pages.Add(pageViewModel);
            ++pageIndex;

            pageViewModel = new RoutingStep2PageViewModel(COMSetup, config, baseIndex + "." + pageIndex);
            pageViewModel.PropertyChanged += ModelPropertyChanged;
            _pages.Add(pageViewModel);
        }

        /// <summary>
        /// Uses the device manager's MMI config folder, or the current working directory when that
        /// folder is null.
        /// </summary>
        private static string RoutingConfigFilePath
        {
            get
            {
                string s_bootPath = DeviceManager.Instance.MMIConfigPath;
                if (s_bootPath == null)
                {
                    s_bootPath = System.Environment.CurrentDirectory;
                }
                return System.IO.Path.Combine(s_bootPath, "routing.cfg");
            }
        }

        /// <summary>
        /// Only a page's LocalActionEnabled and LocalVetoNext affect the buttons, so only changes
        /// to those are relayed as NextEnabled and PrevEnabled changes.
        /// </summary>
        void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "LocalActionEnabled" || e.PropertyName == "LocalVetoNext")
            {
                OnPropertyChanged("NextEnabled");
                OnPropertyChanged("PrevEnabled");

            }
        }

        #endregion // CreatePages

        #region Private Helpers

        /// <summary>
        /// Gives -1 when no page is current; otherwise the page's position in Pages.
        /// </summary>
        int CurrentPageIndex
        {
            get { return (this.CurrentPage == null) ? -1 : this.Pages.IndexOf(this.CurrentPage); }
        }

        /// <summary>
        /// Unsubscribes from every page, removes the tick and turns the heartbeat back on before
        /// raising RequestClose, so page events and timer ticks no longer reach this instance.
        /// </summary>
        void OnRequestClose()
        {
            foreach (RoutingWizardPageViewModelBase viewModel in Pages)
            {
                viewModel.PropertyChanged -= ModelPropertyChanged;
            }
            IXMETRA.Timer.UI.Remove(OnRoutingTick);

            TTP.Instance.EnableHeartbeat(true);
            EventHandler handler = this.RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets the shared setup to defaults, shows the first page, clears the resolved TCP port
        /// and clears DataReadyToSend, which stops OnRoutingTick from acting and re-enables the
        /// heartbeat.
        /// </summary>
        void ReturnToFirstPage()
        {
            _comSetup.SetToDefault();
            this.CurrentPage = this.Pages[0];
            tcp = 0;
            this.DataReadyToSend = false;
        }
        #endregion // Private Helpers

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null delegate to invoke.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion // INotifyPropertyChanged Members
    }
}
