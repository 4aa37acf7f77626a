/*
 * Declares the shared contracts and enums of the work layer. A worker exposes live system status,
 * its configurations, three connection states with change events, a target manager and a position
 * buffer. The other interfaces describe the data the worker publishes: satellites, L-Band beams,
 * targets, file and input services, an I/O device registry and timed positions. Every property
 * here is get-only, so changes go back through methods such as the UpdateConfig overloads and
 * SetPort.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;
using System;

namespace Dravonix.Work
{
    /// <summary>
    /// NotReceived is zero, so an ArrivalState field that was never assigned reads as NotReceived.
    /// </summary>
    public enum ArrivalState
    {
        NotReceived,
        OK,
        Incomplete,
        TimedOut
    }

    /// <summary>
    /// Precise is pinned to 5, which makes Unknown 6 and leaves 3 and 4 without names; casting
    /// those integers gives an unnamed value.
    /// </summary>
    public enum PositionMode
    {
        NoSolution,
        StandAlone,
        Differential,
        Precise = 5,
        Unknown
    }

    /// <summary>
    /// NOTSET is zero and so the default, which keeps it apart from Unknown, which is 1.
    /// </summary>
    public enum LorlerixMode
    {
        NOTSET,
        Unknown,
        Uncorrected,
        Standard,
        Ultra,
        Apex,
        UltraG2,
        ApexG2
    }

    /// <summary>
    /// Holds one ArrivalState for each input sentence or message type, followed by position,
    /// quality, motion and heading values and the satellite constellation.
    /// </summary>
    public interface ISystemStatus
    {
        ArrivalState GGA { get; }

        ArrivalState ZDA { get; }

        ArrivalState GST { get; }

        ArrivalState GSV { get; }

        ArrivalState GSA { get; }

        ArrivalState VTG { get; }

        ArrivalState HeadingArrival { get; }

        ArrivalState Type59 { get; }

        ArrivalState LBandStatus { get; }

        double LBandSignalStrength { get; }

        bool HasZDATime { get; }

        DateTime ZDATime { get; }

        PositionMode PositionMode { get; }

        LorlerixMode LorlerixMode { get; }

        SLatitude Latitude { get; }

        SLongitude Longitude { get; }

        double EllipsoidalHeight { get; }

        double GeoidalHeight { get; }

        double HorizontalError { get; }

        double Latency { get; }

        double HDOP { get; }

        double PDOP { get; }

        double SOG { get; }

        double COG { get; }

        /// <summary>
        /// Two separate headings are kept, named after the HDT and THS forms that HeadingType also
        /// lists.
        /// </summary>
        Heading HeadingHDT { get; }

        Heading HeadingTHS { get; }

        /// <summary>
        /// This partly qualified name resolves through the enclosing Dravonix namespace to the
        /// tracker enum declared with the L-Band messages, because this file has no using for that
        /// namespace.
        /// </summary>
        LBandDecoder.TrackerStatus LBandTrackerStatus { get; }

        IConstellation Constellation { get; }

    }

    /// <summary>
    /// Per-satellite record. Elevation and Azimuth are carried in angle types rather than plain
    /// doubles.
    /// </summary>
    public interface ISVInfo
    {
        bool HasPosition { get; }

        /// <summary>
        /// Returns the Elevation of the Satellite in degrees.
        /// </summary>
        Degree Elevation { get; }
        /// <summary>
        /// Returns the Azimuth of the Satellite in degrees.
        /// </summary>
        Heading Azimuth { get; }

        int Ident { get; }

        SVStatusMode Mode { get; }

        /// <summary>
        /// Being nullable, this has a third state besides true and false.
        /// </summary>
        bool? IsRising { get; }
    }

    /// <summary>
    /// Unknown is zero and therefore the default.
    /// </summary>
    public enum SVStatusMode
    {
        Unknown,
        Used,
        NotUsed
    }

    public interface IConstellation
    {
        /// <summary>
        /// Returns a list of satellite information objects for GPS
        /// </summary>
        IArray<ISVInfo> GPS { get; }

        /// <summary>
        /// Returns a list of satellite information objects for Glonass
        /// </summary>
        IArray<ISVInfo> Glonass { get; }

        /// <summary>
        /// Returns the int number of GPS satellites used in computing the position.
        /// </summary>
        int NmrGPSUsed { get; }

        /// <summary>
        /// Returns the int number of Glonass satellites used in computing the position.
        /// </summary>
         int NmrGlonassUsed { get; }

    }

    /// <summary>
    /// Has the same Update signature as SVTracker.Update in this document.
    /// </summary>
    public interface ISVTracker
    {
        void Update(IConstellation constel, DateTime now);
    }

    public interface IWorker
    {
        /// <summary>
        /// Gets the worker's status object.
        /// </summary>
        ISystemStatus Status { get; }
        /// <summary>
        /// Raised alongside changes to Status.
        /// </summary>
        event EventHandler StatusChanged;

        /// <summary>
        /// Gets the worker's Lorlerix configuration.
        /// </summary>
        ILorlerixConfig LorlerixConfig { get; }

        /// <summary>
        /// Gets the worker's user configuration.
        /// </summary>
        IUserConfig UserConfig { get; }

        /// <summary>
        /// Gets the worker's LBandBeams configuration.
        /// </summary>
        ILBandBeamsConfig BeamsConfig { get; }

        /// <summary>
        /// Gets the worker's targets configuration.
        /// </summary>
        ITargetsConfig TargetsConfig { get; }

        /// <summary>
        /// Gets the worker's L-Band beams.
        /// </summary>
        ILBandBeams LBandBeams { get; }

        /// <summary>
        /// Sets the primary I/O Parameters.
        /// </summary>
        /// <param name="param"></param>
        /// <returns>True if successful, false otherwise.</returns>
        bool SetPort(IOSystemParam param);

        /// <summary>
        /// This overload takes a second parameter set for L-Band input, which matches
        /// IUserConfig.IOParamLBand.
        /// </summary>
        bool SetPort(IOSystemParam param, IOSystemParam lBandParam);

        /// <summary>
        /// Sets the heading input I/O Parameters.
        /// </summary>
        /// <param name="param"></param>
        /// <returns>True if successful, false otherwise.</returns>
        bool SetHeadingPort(IOSystemParam param);

        /// <summary>
        /// Saves changed user configuration to the app process.
        /// </summary>
        /// <param name="config"></param>
        void UpdateConfig(IUserConfig config);

        /// <summary>
        /// Saves changed targets configuration to the app process.
        /// </summary>
        /// <param name="config"></param>
        void UpdateConfig(ITargetsConfig config);

        /// <summary>
        /// Counterpart of IUserConfig.IsNightMode.
        /// </summary>
        void SetDayNightMode(bool isNight);

        /// <summary>
        /// Each connection (primary, heading and RTCM) has its own state and its own change event,
        /// matching the IOParam, IOParamHeading and IOParamRTCM settings.
        /// </summary>
        event EventHandler ConnectionStateChanged;
        IOSystemConnectionState ConnectionState { get; }

        event EventHandler HeadingConnectionStateChanged;
        IOSystemConnectionState HeadingConnectionState { get; }

        event EventHandler RTCMConnectionStateChanged;
        IOSystemConnectionState RTCMConnectionState { get; }

        /// <summary>
        /// IUserConfig also carries an Identifier.
        /// </summary>
        event EventHandler IdentifierChanged;
        string Identifier { get; }


        void SaveUserConfig();

        void SaveTargetsConfig();

        IPositionBuffer PositionBuffer { get; }

        ITargetManager TargetManager { get; }
        /// <summary>
        /// Heading has its own arrival state here, separate from ISystemStatus.HeadingArrival.
        /// </summary>
        ArrivalState HeadingState { get; }
        Heading Heading { get; }

        Geog RefPosition { get; }

        void ReConnectPorts();
    }

    #region LBand Beam Services

    /// <summary>
    /// Encapsulates operations for L-Band Beam Services
    /// </summary>
    public interface ILBandBeams
    {
        /// <summary>
        /// Gets a collection of info objects pertaining to L-Band beams visible from the specified location
        /// and at the specified elevation mask.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="elevationMask"></param>
        /// <returns></returns>
        IArray<LBandBeamInfo> GetVisibleBeams(Geog position, Degree elevationMask);

    }

    /// <summary>
    /// Encapsulates L-Band beam configuration.
    /// </summary>
    public interface ILBandBeamsConfig
    {
        /// <summary>
        /// Gets a mutable collection of L-Band beams.
        /// </summary>
        IArray<LBandBeam> Beams { get; }

    }

    #endregion 

    #region Lorlerix Config

    /// <summary>
    /// Reactive is zero and therefore the default. The two interval modes sit beside
    /// UpdateIntervalSeconds and UpdateSyncDelayMS.
    /// </summary>
    public enum UpdateMode
    {
        Reactive,
        Interval,
        IntervalSync
    }

    public enum WindowMode
    {
        Normal,
        NoBorder,
        FullScreen
    }

    /// <summary>
    /// Holds one limit for each position mode, named after the PositionMode members, so a single
    /// setting can differ between Precise, Differential and StandAlone solutions.
    /// </summary>
    public interface ICalcLimits
    {
        double Precise { get; }
        double Differential { get; }
        double StandAlone { get; }
    }

    /// <summary>
    /// Encapsulates Lorlerix configuration.
    /// </summary>
    public interface ILorlerixConfig
    {
        /// <summary>
        /// Units are carried in the member names: seconds, milliseconds (MS) and pixels (Px).
        /// Status thresholds come in ToRed and ToAmber pairs.
        /// </summary>
        double TimeOut { get; }

        bool IsLD6 { get; }

        WindowMode WindowMode { get; }

        UpdateMode UpdateMode { get; }

        double UpdateIntervalSeconds { get; }

        /// <summary>
        /// Given in milliseconds, whereas UpdateIntervalSeconds is given in seconds.
        /// </summary>
        int UpdateSyncDelayMS { get; }

        ICalcLimits LatencyGraphScale { get; }

        ICalcLimits HorizontalErrorGraphScale { get; }

        /// <summary>
        /// Age and 2D-error thresholds vary by position mode through ICalcLimits, while the PDOP,
        /// heading and L-Band signal thresholds below are single values.
        /// </summary>
        ICalcLimits AgeStatusToRed { get; }

        ICalcLimits AgeStatusToAmber { get; }

        double PDOPStatusToRed { get; }

        double PDOPStatusToAmber { get; }

        ICalcLimits Error2DToRed { get; }

        ICalcLimits Error2DToAmber { get; }
        
        double HeadingToRed { get; }

        double HeadingToAmber { get; }
        
        double LBandSignalToRed { get; }

        double LBandSignalToAmber { get; }

        /// <summary>
        /// These pair by name with VesselMinSpeed and VesselMaxSpeed in IUserConfig.
        /// </summary>
        double VesselMinSpeedMax { get; }

        double VesselMaxSpeedMax { get; }

        double TrackPlotMaxScaleRadius { get; }

        int VTGBufferLength { get; }

        bool UseFallbackHeading { get; }

        bool DisableSVRotation { get; }

        double TargetRangeDisplayCentreLimit { get; }

        double TargetRangeDisplayOuterLimit { get; }

        bool UseTargetMapAnimations { get; }

        double TargetMapInnerRadiusPx { get; }

        double TargetMapOuterMarginPx { get; }

        double TargetMapAnimationDuration { get; }

        /// <summary>
        /// One default port for each HeadingSourceLocation value.
        /// </summary>
        int DefaultPortHeadingExternal { get; }

        int DefaultPortHeadingInternal { get; }
    }

    #endregion

    #region Targets Config

    /// <summary>
    /// Auto is zero and therefore the default.
    /// </summary>
    public enum VesselScaleMode
    {
        Auto,
        Fixed
    }

    public enum VesselRefPoint
    {
        Antenna,
        Centre
    }

    /// <summary>
    /// Each shape has an Ident and its dimensions; ITargetsConfig keeps a list of these beside an
    /// int SelectedVesselShape.
    /// </summary>
    public interface IVesselShapeConfig
    {
        int Ident { get; }

        double Length { get; }

        double Width { get; }
    }

    public interface ITargetsConfig
    {
        VesselScaleMode VesselScaleMode { get; }

        VesselRefPoint VesselRefPoint { get; }

        /// <summary>
        /// Forward and right offsets of the antenna, used together with VesselRefPoint.
        /// </summary>
        double AntOffsetForward { get; }

        double AntOffsetRight { get; }

        double VesselLength { get; }

        double VesselWidth { get; }

        /// <summary>
        /// Length setting beside the RangeBuffer and BearingBuffer that ITargetInfo exposes.
        /// </summary>
        int RangeBearingBufferLength { get; }

        IArray<ITargetConfig> Targets { get; }

        int SelectedVesselShape { get; }

        IArray<IVesselShapeConfig> VesselShapes { get; }
    }

    #endregion

    #region User Config

    public enum HeadingType
    {
        HDT,
        THS
    }

    /// <summary>
    /// The same enum is used for both OutSDMode and InSDMode, so input and output can be set
    /// independently.
    /// </summary>
    public enum OutputSDMode
    {
        OneSD,
        Percent95
    }

    /// <summary>
    /// Each receiver type has a matching DefaultPort property in IUserConfig. LD7 also has an
    /// L-Band port, and LD6 has its own heading-source setting.
    /// </summary>
    public enum ReceiverType
    {
        LD5,
        LD6,
        LD7,
    }

    public enum HeadingSourceLocation
    {
        External,
        Internal,
    }

    /// <summary>
    /// Four I/O parameter sets: primary, heading, RTCM and L-Band.
    /// </summary>
    public interface IUserConfig
    {
        IOSystemParam IOParam { get; }
        IOSystemParam IOParamHeading { get; }
        IOSystemParam IOParamRTCM { get; }
        IOSystemParam IOParamLBand { get; }

        bool HeadingInputEnabled { get; }

        HeadingType HeadingInputType { get; }

        double HeadingInputMaxAge { get; }

        double HeadingCorrection { get; }

        double VesselMinSpeed { get; }

        double VesselMaxSpeed { get; }

        double BubbleTrailInterval { get; }

        int BubbleTrailLength { get; }

        OutputSDMode OutSDMode { get; }

        OutputSDMode InSDMode { get; }

        bool IsNightMode { get; }

        double BubbleTrailScaleRadius { get; }

        ReceiverType ReceiverType { get; }

        HeadingSourceLocation HeadingSourceLD6 { get; }

        int DefaultPortLD5 { get; }
        int DefaultPortLD6 { get; }
        int DefaultPortLD7 { get; }
        int DefaultPortLD7LBand { get; }

        string Identifier { get; }
    }

    #endregion

    #region Targets 

    /// <summary>
    /// Blank is zero and therefore the default.
    /// </summary>
    public enum TargetState
    {
        Blank,
        Disabled,
        Enabled
    }

    /// <summary>
    /// The stored position here is two plain doubles, whereas ITargetInfo exposes it as a Geog
    /// Location.
    /// </summary>
    public interface ITargetConfig
    {
        int Ident { get; }

        string Name { get; }

        TargetState Status { get; }

        double Latitude { get; }

        double Longitude { get; }
    }


    /// <summary>
    /// Live view of a target: the current range and bearing, their buffered histories, and a
    /// sameness test that goes through IsTheSameAs rather than reference equality.
    /// </summary>
    public interface ITargetInfo
    {
        int Ident { get; }

        TargetState Status { get; }

        double Range { get; }

        Heading Bearing { get; }

        IArray<double> RangeBuffer { get; }

        IArray<Heading> BearingBuffer { get; }

        Geog Location { get; }

        string Name { get; }

        bool IsTheSameAs(ITargetInfo iTargetInfo);
    }

    /// <summary>
    /// Inherits both IArray and IEnumerable of ITargetInfo, so targets can be indexed and also
    /// queried with LINQ.
    /// </summary>
    public interface ITargetManager : IArray<ITargetInfo>, IEnumerable<ITargetInfo>
    {
        /// <summary>
        /// Both create overloads return the concrete TargetInfo type rather than the interface.
        /// </summary>
        TargetInfo CreateTargetAt(int ident, Geog location);

        TargetInfo CreateTargetAt(int ident, double range, Heading bearing);

        /// <summary>
        /// Uses the bool-plus-out pattern: the return value tells whether the out values were
        /// computed.
        /// </summary>
        bool CalculateTotalExtent(out double east, out double north, out Grid topLeft);

        bool CalculateTargetGrid(Geog location, out Grid position);

        ITargetInfo ActiveTarget { get; }
    }

    /// <summary>
    /// Represents a local service for writing to and reading from files.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// The Open methods return an OpenResult and hand back contents through an out parameter.
        /// The Write and Append methods return a WriteResult.
        /// </summary>
        string CommonFilesPath { get; }

        OpenResult OpenTextFile(string path, out string text);

        OpenResult OpenXMLFile(string path, out XDocument doc);

        OpenResult OpenBinaryFile(string path, out System.IO.Stream stream);

        WriteResult WriteTextFile(string path, string text);

        WriteResult WriteXMLFile(string path, XDocument doc);

        WriteResult WriteBinaryFile(string path, Bytes bytes);

        WriteResult AppendTextFile(string path, string toAdd);

        WriteResult AppendBinaryFile(string path, Bytes bytes);
    }

    public enum TextInputState
    {
        Idle,
        Active
    }

    /// <summary>
    /// Two SimulateKey overloads: one takes a WPF key and the other a PhoneKeyPadKey with a
    /// numeric-only flag.
    /// </summary>
    public interface IInputSystem
    {
        void SimulateTextInput(string key);

        void SimulateKey(System.Windows.Input.Key key);

        void SimulateKey(PhoneKeyPadKey key, bool isNumericOnly);

        void SignReverse();
    }

    #endregion


    #region IOSystem

    /// <summary>
    /// Carries the device name with the new state, so one handler can serve several devices.
    /// </summary>
    public delegate void IOConnectionStateEventHandler(string deviceName, IOSystemConnectionState state);

    /// <summary>
    /// Devices are addressed by name in every lookup, add, update, remove and reconnect call.
    /// Changed reports changes to the registry.
    /// </summary>
    public interface IIOSystem
    {
        IArray<IOSystemPortInfo> GetPortList();

        IArray<IIOSystemDevice> Devices { get; }

        IIOSystemDevice FindDevice(string name);

        IIOSystemDevice ObtainDevice(string name, IOSystemParam param);

        IIOSystemDevice AddDevice(string name, IOSystemParam param);

        bool UpdateDevice(string name, IOSystemParam param);

        bool RemoveDevice(string name);

        event EventHandler Changed;

        void ReconnectDevice(string deviceName);
    }

    public interface IIOSystemDevice
    {
        string Name { get; }
        IOSystemParam Param { get; }

        IDevice Device { get; }

        IOSystemConnectionState ConnectionState { get; }
    }

    /// <summary>
    /// None is zero and therefore the default.
    /// </summary>
    public enum IOSystemType
    {
        None,
        SerialPort,
        ClientSocket
    }

    /// <summary>
    /// None is zero and therefore the default, distinct from NotConnected.
    /// </summary>
    public enum IOSystemConnectionState
    {
        None,
        UnableToOpenHandle,
        NotConnected,
        Working
    }

    /// <summary>
    /// Each value equals its rate, so casting to int gives the bits per second directly; for
    /// example (int)b19200 is 19200. Declaration order does not affect the values.
    /// </summary>
    public enum IOSystemBaudRates
    {
        b9600 = 9600,
        b1200 = 1200,
        b2400 = 2400,
        b4800 = 4800,
        b19200 = 19200,
        b38400 = 38400,
        b57600 = 57600,
        b115200 = 115200,
        b230400 = 230400
    }

    /// <summary>
    /// Values equal the number of data bits.
    /// </summary>
    public enum IOSystemDataBits
    {
        d5 = 5,
        d6 = 6,
        d7 = 7,
        d8 = 8
    }

    public enum IOSystemParity
    {
        None,
        Odd,
        Even
    }

    /// <summary>
    /// None is 0 and One is 1.
    /// </summary>
    public enum IOSystemStopBits
    {
        None,
        One
    }

    #endregion

    /// <summary>
    /// NotFound is zero, so a default OpenResult is not Success.
    /// </summary>
    public enum OpenResult
    {
        NotFound,
        Corrupt,
        NoPermission,
        Success
    }

    /// <summary>
    /// Created is zero and therefore the default.
    /// </summary>
    public enum WriteResult
    {
        Created,
        Overwritten,
        NoSpace,
        Error
    }

    #region PositionBuffer
    /// <summary>
    /// Two GetPosition overloads: one returns a Grid for a UTC time given the current UTC time, and
    /// the other returns the buffer item for a UTC time. Items can also be read by index up to
    /// Count, or as Current.
    /// </summary>
    public interface IPositionBuffer
    {
        Grid GetPosition(DateTime utc, DateTime utcNow);

        IPositionBufferItem GetPosition(DateTime utc);

        IPositionBufferItem this[int i] { get; }

        IPositionBufferItem Current { get; }

        int Count { get; }
    }

    /// <summary>
    /// Each entry pairs a UTC time with a position, antenna offset and heading.
    /// </summary>
    public interface IPositionBufferItem
    {
        DateTime UTC { get; }

        Geog Geog { get; }

        Offset AntOffset { get; }

        Heading Heading { get; }
    }
    #endregion 
}
