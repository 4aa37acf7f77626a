using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

using Lorlerix.API;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// This class is used to store the COM Port Setup information that the LD6 Message Decoder uses to start the correct
    /// Threads to handle incoming traffic.  It is also used by the Unit Client Interface to send associated messages to the device
    /// </summary>
    public class COMSetup : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor sets the sentinels, so a new object never holds mixed defaults.
        /// </summary>
        public COMSetup()
        {
            SetToDefault();
        }

        private COMPortState _comState;
        ///<summary>
        ///Defines whether the COM port should be open (<see cref="COMPortState.Open"/>) or closed (<see cref="COMPortState.Close"/>)
        ///</summary>
        public COMPortState ComState
        {
            get { return _comState; }
            set
            {
                // All the notifying setters return early on an equal value, so assigning the
                // current value raises no PropertyChanged.
                if (value == _comState) return;
                _comState = value;
                OnPropertyChanged("ComState");
            }
        }

        private COMPorts _comPort;
        ///<summary>
        ///Defines the COM port on the host machine to be used for the connection
        ///</summary>
        public COMPorts COMPort
        {
            get { return _comPort; }
            set
            {
                if (value == _comPort) return;
                _comPort = value;
                OnPropertyChanged("COMPort");
            }
        }

        private BaudRate _baudRate;
        ///<summary>
        ///Defines the Baud Rate to be used on the serial link. Valid options are <see cref="BaudRate"/>
        ///</summary>
        public BaudRate BaudRate
        {
            get { return _baudRate; }
            set
            {
                if (value == _baudRate) return;
                _baudRate = value;
                OnPropertyChanged("BaudRate");
            }
        }

        private DataBits _dataBits;
        ///<summary>
        ///Defines the number of bits per character (byte) to configure the serial link. Valid options are <see cref="DataBits"/>
        ///</summary>
        public DataBits DataBits
        {
            get { return _dataBits; }
            set
            {
                if (value == _dataBits) return;
                _dataBits = value;
                OnPropertyChanged("DataBits");
            }
        }

        private StopBits _stopBits;
        ///<summary>
        ///Defines the number of stop bits for the serial link. Valid options are <see cref="StopBits"/>
        ///</summary>
        public StopBits StopBits
        {
            get { return _stopBits; }
            set
            {
                if (value == _stopBits) return;
                _stopBits = value;
                OnPropertyChanged("StopBits");
            }
        }

        private Parity _parity;
        ///<summary>
        ///Defines the Parity for the serial link. Valid options are <see cref="Parity"/>
        ///</summary>
        public Parity Parity
        {
            get { return _parity; }
            set
            {
                if (value == _parity) return;
                _parity = value;
                OnPropertyChanged("Parity");
            }
        }

        private DeviceType _deviceType;
        ///<summary>
        ///Defines the type of device that is at the opposite end of the serial link. Valid options are <see cref="DeviceType"/>
        ///If it is a receiver with heading ("Auxiliary" or "Head"), then a <see cref="DeviceModel"/> of None needs to be sent as well as a <see cref="DevicePort"/> of None.
        ///A heading receiver requires the message <see cref="MessageTypeCOMSetup.AuxiliaryHead"/> to be sent.
        ///If it is an "Output" device i.e. Log/Output device such as NMEA, then <see cref="DevicePort"/> is "None" and a valid option is chosen for <see cref="DeviceModel"/>
        ///An Output device also requires a different COM setup message <see cref="MessageTypeCOMSetup.Output"/> to be sent.
        ///If it is an "Input" device i.e. a reference station, then a message of type <see cref="MessageTypeCOMSetup.Input"/> is sent.
        ///</summary>
        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (value == _deviceType) return;
                _deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        private DevicePort _devicePort;
        ///<summary>
        ///Defines the Serial Port on the opposite device that this unit will connect to. There are restrictions one what devices can connect to which
        ///port.  Detailed here:
        ///Port A1 cannot be used with an<br />
        ///   ·	Aux GPS<br />
        ///   ·	Aux GLONASS<br />
        ///   ·	Aux Board<br />
        ///Port B1 cannot be used with<br />
        ///   ·	Reference Station<br />
        ///   ·	Aux GPS<br />
        ///   ·	Aux GLONASS<br />
        ///   ·	Aux Board<br />
        ///Port B2 cannot be used with<br />
        ///   ·	Reference Station<br />
        ///   ·	Aux GPS<br />
        ///   ·	Aux GLONASS<br />
        ///   ·	Aux Board<br />
        ///   ·	Output<br />
        ///Port C cannot be used with<br />
        ///   ·	Output<br />
        ///   ·	Aux GPS<br />
        ///   ·	Aux GLONASS<br />
        ///   ·	Aux Board<br />
        /// </summary>
        public DevicePort DevicePort
        {
            get { return _devicePort; }
            set
            {
                if (value == _devicePort) return;
                _devicePort = value;
                OnPropertyChanged("DevicePort");
            }
        }

        private DeviceModel _deviceModel;
        ///<summary>
        ///Defines the kind of device that will be connected on the serial port. It is only valid for an Output unit. Refer to the restrictions above. Valid options
        ///are <see cref="DeviceModel"/>
        ///</summary>
        public DeviceModel DeviceModel
        {
            get { return _deviceModel; }
            set
            {
                if (value == _deviceModel) return;
                _deviceModel = value;
                OnPropertyChanged("DeviceModel");
            }
        }

        public bool IsValidGNSS()
        {
            // True only for an Aux GPS or Aux GLONASS device whose DevicePort is still
            // default(DevicePort), the enum's zero value.
            if (_deviceType == DeviceType.AuxGlonass || _deviceType == DeviceType.AuxGPS)
            {
                if (_devicePort == default(DevicePort))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses case-sensitive substring matching, so "Ext RTCM 1" and "Gyro Input" both return
        /// false. title must not be null.
        /// </summary>
        public bool IsDevice(string title)
        {
            // if it is a solution, that is a binding, don't set IsDevice true
            // if it is a solution (RTCM or Gyro) then don't set IsDevice true

            if (title.Contains("Solution") || title.Contains("RTCM")
                || title.Contains("Gyro") || title.Contains("Verify"))
                return false;
        
            return true;
        }

        public bool IsSolution
        {
            get
            {
                // IsSolution is true only for SolutionType.OUT, while HasSolution is true for any
                // type other than NONE.
                if (this.SolutionType == SolutionType.OUT)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// The order of checks matters: heading wins over the external RTCM flags. The strings
        /// returned must equal the RoutingConfigFileSource constants GyroInput, XRtcmInput1,
        /// XRtcmInput2 and VerifyQC.
        /// </summary>
        public string GetDevice()
        {
            if (HasHeading == true)
                return "Gyro Input";
            if (IsExtRtcm1 == true)
                return "Ext RTCM 1";
            if (IsExtRtcm2 == true)
                return "Ext RTCM 2";
            if (DeviceType == DeviceType.VerifyQC)
                return "VerifyQC";
            return DeviceModel.ToString();
        }
        /// <summary>
        /// These strings must equal the RoutingConfigFileData constants. A solution yields an empty
        /// string, not a port name.
        /// </summary>
        public string GetIOPort()
        {
            if (HasHeading == true)
                return "Head.";
            if (IsExtRtcm1 == true)
                return "XRtcm1";
            if (IsExtRtcm2 == true)
                return "XRtcm2";
            if (HasSolution == true)
                return "";
            return DevicePort.ToString();
        }


        public PositionService GetPositionService(string val)
        {
            try
            {
                // Exact, case-sensitive match; "std" or null maps to Unknown.
                switch (val)
                {
                    case "Std":
                        return PositionService.Standard;
                    case "Std+":
                        return PositionService.StandardPlus;
                    case "Apex":
                        return PositionService.Apex;
                    case "Ultra":
                        return PositionService.Ultra;
                    case "Glo":
                        return PositionService.Glonass;
                    case "Extra":
                        return PositionService.Extra;
                    case "GNSS":
                        return PositionService.GNSS;
                    default:
                        return PositionService.Unknown;
                }
            }
            catch (Exception)
            {
                return PositionService.Unknown;
            }
        }


        ///<summary>
        ///Set up a blank COMSetup object
        ///Set to Sentinels for message decoding logic ease
        ///</summary>
        public void SetToDefault()
        {
            // SolutionType, InputType and IOSectionNo raise no PropertyChanged. The serial
            // parameters and ComState are not reset here.
            SolutionType = SolutionType.NONE;
            InputType = XRTCMType.None;
            HasHeading = false;
            IsExtRtcm1 = false;
            IsExtRtcm2 = false;
            IOSectionNo = 0;

            DeviceModel = DeviceModel.None;
            DevicePort = DevicePort.None;
            DeviceType = DeviceType.None;

            OldSetup = null;

            // This is to stop the connection dialog continually vibrating
            _comPort = COMPorts.COM2;
        }


        private bool hasHeading;
        ///<summary>
        ///Is True if there is a receiver connected to this port to provide heading information used by the background expert system algorithm
        ///</summary>
        public bool HasHeading
        {
            get { return this.hasHeading; }
            set
            {
                if (value == hasHeading) return;
                hasHeading = value;
                OnPropertyChanged("HasHeading");
            }
        }

        private bool isExtRtcm1;
        ///<summary>
        ///Is True if there is an External RTCM corrections device connected to input 1
        ///</summary>
        public bool IsExtRtcm1
        {
            get { return this.isExtRtcm1; }
            set
            {
                if (value == isExtRtcm1) return;
                isExtRtcm1 = value;
                OnPropertyChanged("IsExtRtcm1");
            }
        }

        private bool isExtRtcm2;
        ///<summary>
        ///Is True if there is an External RTCM corrections device connected to input 2
        ///</summary>
        public bool IsExtRtcm2
        {
            get { return this.isExtRtcm2; }
            set
            {
                if (value == isExtRtcm2) return;
                isExtRtcm2 = value;
                OnPropertyChanged("IsExtRtcm2");
            }
        }

        public bool HasSolution
        {
            get
            {
                if (this.SolutionType == SolutionType.NONE)
                    return false;
                return true;
            }
        }

        public SolutionType SolutionType
        {
            get;
            set;
        }

        /// <summary>
        /// Public field: changes to it raise no PropertyChanged.
        /// </summary>
        public string extRtcmSel;
        public eRTCMType ExtRtcmType
        {
            get { return this.extRtcmType; }
            set { this.extRtcmType = value; }
        }

        public XRTCMType InputType
        {
            get { return this.inputType; }
            set { this.inputType = value; }
        }

        private eRTCMType extRtcmType;
        private XRTCMType inputType;

        ///<summary>
        ///Sets the index COM Setup section - Max 2 in LD6 (Indexes from 0)
        ///</summary>
        public int IOSectionNo
        {
            get { return this.outputNo; }
            set { this.outputNo = value; }
        }

        private COMSetup oldSetup;
        public COMSetup OldSetup
        {
            get { return oldSetup; }
            set { this.oldSetup = value; }
        }

        private int outputNo;

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The empty delegate lets OnPropertyChanged invoke the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
