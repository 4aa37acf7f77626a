namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Device (module or service) types. The router board reports them by name, so the names are
    /// those of the board's messages and of the mapping files.
    /// </summary>
    public enum DeviceType
    {
        None,
        UNKNOWN,
        EMPTY,
        DeviceType_Empty,
        null_device,
        LBAND,
        GNSS1,
        GNSS2,
        IALA,
        HF,
        UHF,
        MF,
        LD6,
        LD,
        Logger,
        EVENTLOGGER,
        EventMonitoring,
        DATALOGGER,
        DataLogging,
        Algorithms,
        Algorithm,
        AlgorithmHF,
        AlgorithmUHF,
        AlgorithmIALA,
        RTMFVC,
        PositionAuxNode,
        VDPAux,
        PE,
        TTPSystem,
        Router,
        NAV,
        PRCU,
        BGAN,
        IDHWIC,
        GPM2,
        Topcon,
        AuxGPS,
        AuxGlonass,
        VerifyQC,
        VERIFY_QC,
        QC_RECEIVER,
        IMARINEA,
        MF_BEACON,
        SEATEAM,
        SEATEAM_NMEA,
        EXT_RTCM_IN,
        EXT_RTCM_IN2,
        GNSSCARD,
        L_BAND,
        MFCARD,
        OEM615,
        TTFF_RTCM_TCPIP_SERVER_PORT3100,
        UBLOX_DF100_TCP,
        MARINE_FEED,
        NMEA,
        NMEA_178,
        RTCM
    }

    /// <summary>
    /// Ports of a device or service.
    /// </summary>
    public enum DevicePort
    {
        None,
        DATA1,
        DATA2,
        DATA3,
        DATA4,
        CONFIG,
        SERVICE,
        LOGGING,
        GGA,
        Realtime,
        LD3_to_LD6,
        Router_Config,
        Router_Prog,
        InputLogging,
        TTP,
        Network_RA,
        Single,
        PORT_0,
        PORT_1,
        PORT_2,
        PORT_3,
        Port1,
        Port2,
        Port3,
        Port4
    }

    /// <summary>
    /// Module models as the router board reports them.
    /// </summary>
    public enum DeviceModel
    {
        None,
        DeviceModel_Empty,
        INTERNAL,
        EXTERNAL,
        OEM6,
        Topcon,
        LD,
        LD500,
        GR3,
        AsteRx2,
        R100,
        SBX4,
        CPCADL2M,
        M800_GNSS,
        M800_LBAND,
        M800_MARINE,
        M900,
        QC_RECEIVER
    }

    /// <summary>
    /// The serial ports of the router board; the value is the port number.
    /// </summary>
    public enum COMPorts
    {
        COM1 = 1,
        COM2 = 2,
        COM3 = 3,
        COM4 = 4,
        COM5 = 5,
        COM6 = 6,
        COM7 = 7,
        COM8 = 8,
        COM9 = 9,
        COM10 = 10,
        COM11 = 11,
        COM12 = 12,
        COM13 = 13,
        COM14 = 14,
        COM15 = 15
    }

    /// <summary>
    /// Line standard of a serial port.
    /// </summary>
    public enum COMPortState
    {
        NONE,
        RS232,
        RS422,
        TRISTATE
    }

    /// <summary>
    /// Serial line speed; the value is the speed in bits per second.
    /// </summary>
    public enum BaudRate
    {
        BAUD1200 = 1200,
        BAUD2400 = 2400,
        BAUD4800 = 4800,
        BAUD9600 = 9600,
        BAUD19200 = 19200,
        BAUD38400 = 38400,
        BAUD57600 = 57600,
        BAUD115200 = 115200,
        BAUD230400 = 230400
    }

    /// <summary>
    /// Data bits of a serial line; the value is the number of bits.
    /// </summary>
    public enum DataBits
    {
        SevenDataBits = 7,
        EightDataBits = 8
    }

    /// <summary>
    /// Stop bits of a serial line; the value is the number of bits.
    /// </summary>
    public enum StopBits
    {
        OneStopBits = 1,
        TwoStopBits = 2
    }

    /// <summary>
    /// Parity of a serial line.
    /// </summary>
    public enum Parity
    {
        NoParity,
        Odd,
        Even
    }

    /// <summary>
    /// Operating mode of the LD6.
    /// </summary>
    public enum LD6Mode
    {
        Normal,
        Standard,
        QC,
        QCMode,
        Dravonix,
        ExecutiveRoute,
        LD4,
        LD6,
        Operational,
        Operation,
        Maintenance,
        Application,
        Advanced,
        COMBINED,
        GNSS_MF,
        StandAloneMode,
        MFCORRISDOCEANWAYSAUTO
    }

    /// <summary>
    /// Severity of a status line shown to the user.
    /// </summary>
    public enum TypeOfMessage
    {
        Green,
        Orange,
        Red
    }

    /// <summary>
    /// Kind of an external RTCM input of the algorithms.
    /// </summary>
    public enum XRTCMType
    {
        None,
        Lorlerix,
        External,
        XRTCM,
        IP,
        externalAt1sec,
        intertialAt1sec
    }

    /// <summary>
    /// Source of the external RTCM stream.
    /// </summary>
    public enum eRTCMType
    {
        LORLERIX,
        LORLERIX_RTCM,
        RTCM,
        NOVATEL,
        BINARY
    }

    /// <summary>
    /// Change made to the navigation breadcrumb.
    /// </summary>
    public enum NavAction
    {
        Add,
        Remove
    }

    namespace Comms
    {
        /// <summary>
        /// Communication channels of the LD6 used in alert titles.
        /// </summary>
        public enum Port
        {
            AlertManagement
        }
    }
}
