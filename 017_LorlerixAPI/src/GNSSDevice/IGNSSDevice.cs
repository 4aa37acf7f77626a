/*
 * Interfaces to a GNSS receiver. IGNSSDevice gathers module details, a watchdog, read-only control
 * settings, position and observations. IControlViewer exposes each receiver setting as an
 * IDataItem, and IControl re-declares the same settings as IDataItemConfig so they can be written,
 * adding direct device access and observation requests. IGNSSDeviceController swaps the viewer for
 * IControl, while IGNSSDeviceControl offers its own writable masks and per-port configuration.
 */
using System;
using IXMETRA;
using GNSS = IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA.Coord;
using Lorlerix.API.Device;


namespace Lorlerix.API.GNSSDevice
{
    public interface IGNSSDevice
    {
        IModuleInformation Module { get; }
        IWatchDog WatchDog { get; }
        IControlViewer Control { get; }

        IPosition Position { get; }
        IObservation Observation { get;  }
    }

    public interface IGNSSDeviceControl: IGNSSDevice // remote
    {

        // def: viewer that provides notification of changes in data item state
        IDataItemConfig<Double> PvtElevMaskConfig { get; }

        IDataItemConfig<Double> TrackingElevMaskConfig { get; } 

        IDataItemConfig<Double> DOPMaskConfig { get; }

        IDataItemConfig<Double> SNRMaskConfig { get; }

        IDataItemConfig<Double> PrecisionConfig { get; }

        /// <summary>
        /// portIndex picks the port whose message outputs and interval are returned for editing.
        /// </summary>
        IPortConfig GetPortConfig(int portIndex);

        IDataItemConfig<MarkerPolarity> EventMarkerConfig { get; }

        IDataItemConfig<String> AccessCodeConfig { get; }
    }

          
    public interface IGNSSDeviceController : IGNSSDevice // controller
    {
        /// <summary>
        /// Declared without new, this still hides IGNSSDevice.Control: code holding
        /// IGNSSDeviceController gets IControl, code holding IGNSSDevice gets the IControlViewer,
        /// which IControl extends.
        /// </summary>
        IControl Control { get;  }
    }
    
    /// <summary>
    /// Read only interface to Control settings of device
    /// </summary>
    public interface IControlViewer
    {
        IDataItem<Degree> PvtElevMask { get;  }
        IDataItem<Degree> TrackingElevMask { get; }
        IDataItem<Double> DOPMask { get;  }
        IDataItem<int> SNRMask { get; } 
        IDataItem<int> Precision { get; } 
        IDeviceListener Device { get; }

        event ParserBlockHandler ParserOutput;
        IPorts Port { get; }
        IPPSParameters PPS { get;  }
        IDataItem<String> AccessCode { get;  }

        IDataItem<PPPSolutionType> PPPType { get;  }
        IDataItem<String> PVTMode { get; }
        IDataItem<String> RTKEnabled { get; }
        IDataItem<String> COM4BaudRate { get; }

        IDataItem<Degree> PSRElevMask { get; }
        IDataItem<Degree> PPPElevMask { get; }
        IDataItem<uint> DQI { get; }
        IDataItem<String> SBASMode { get; }
        IDataItem<String> COM1BaudRate { get; }
        IDataItem<String> COM2BaudRate { get; }
        IDataItem<String> Com2DataInOut { get; }
        IDataItem<String> RTCMv2Compatibility { get; }
        IDataItem<String> NmeaMsg { get; }
        IDataItem<Degree> HeadOffset { get; }
    }

    /// <summary>
    ///  Interface to settings of a device, allows updates
    /// </summary>
    public interface IControl : IControlViewer // remote
    {
        /// <summary>
        /// Each setting here hides the viewer member of the same name with its IDataItemConfig
        /// form, so a setting is read through the viewer and written through this interface; an
        /// implementation may return one object for both, since IDataItemConfig extends IDataItem.
        /// </summary>
        IDataItemConfig<Degree> PvtElevMask { get; }
        IDataItemConfig<Degree> TrackingElevMask { get; }
        IDataItemConfig<Double> DOPMask { get; }
        IDataItemConfig<int> SNRMask { get; }
        IDataItemConfig<int> Precision { get; }

        IDeviceDirect Device { get; }
        IPortsConfig Port { get; }
        IPPSParametersConfig PPS { get; }

        IDataItemConfig<String> AccessCode { get; }
        IObsControl ObsControl { get; }

        IDataItemConfig<String> PVTMode { get;}
        IDataItemConfig<String> COM4BaudRate { get; }

        IDataItemConfig<PPPSolutionType> PPPType { get; }
        IDataItemConfig<String> RTKEnabled { get; }
        IDataItemConfig<Degree> PSRElevMask { get; }
        IDataItemConfig<Degree> PPPElevMask { get; }
        IDataItemConfig<uint> DQI { get; }
        IDataItemConfig<String> SBASMode { get; }
        IDataItemConfig<String> COM1BaudRate { get; }
        IDataItemConfig<String> COM2BaudRate { get; }
        IDataItemConfig<String> Com2DataInOut { get; }
        IDataItemConfig<String> RTCMv2Compatibility { get; }
        IDataItemConfig<String> NmeaMsg { get; }
        IDataItemConfig<Degree> HeadOffset { get; }
    }

    /// <summary>
    /// Receivers name the two edges differently; the other names are aliases of the two values.
    /// </summary>
    public enum MarkerPolarity
    {
        /// <summary>
        /// RisingEdge is 0 and FallingEdge is 1, and every later name equals one of them:
        /// Enum.Parse of "NEGATIVE" gives 1, the same as FallingEdge, while turning a value back
        /// into text may give any alias, so compare values rather than names.
        /// </summary>
        RisingEdge, FallingEdge,
        Low2High = RisingEdge, LOW2HIGH = RisingEdge, LeadingEdge = RisingEdge, Positive = RisingEdge, POSITIVE = RisingEdge,
        /// <summary>
        /// Inactive also maps to 0, so once stored it cannot be told apart from a rising edge.
        /// </summary>
        Inactive = RisingEdge,
        High2Low = FallingEdge, HIGH2LOW = FallingEdge, MarkFalling = FallingEdge, Negative = FallingEdge, NEGATIVE = FallingEdge,
    };

    public interface IPPSParameters
    {
        PPSInterval Interval { get; }
        MarkerPolarity Polarity { get; }
        Double DelayNS { get;  }
        PPSTimingAlignment TimingAlignment { get; }

        event DataUpdateHandler ParametersChanged;
        event DataUpdateHandler ParametersChangedFromDevice;
    }

    public interface IPPSParametersConfig : IPPSParameters
    {
        new PPSInterval Interval { get; set; }
        new MarkerPolarity Polarity { get; set; }
        new Double DelayNS { get; set; }
        new PPSTimingAlignment TimingAlignment { get; set; }

        void Update();
        void UpdateFromDevice();
    }

    /// <summary>
    /// Members take implicit values 0 to 7 in declared order, with Off as 0.
    /// </summary>
    public enum PPSInterval { Off, msec100, msec200, msec500, sec1, sec2, sec5, sec10 };
    public enum PPSTimingAlignment { TimeSys, UTC, RxClock, GLONASS }

    /// <summary>
    /// None (1) and NONE (13) are separate members with different values, so a check against one
    /// does not match the other.
    /// </summary>
    public enum PPPSolutionType { Unknown, None, Apex, Ultra, PPP, Lorlerix, Auto, PALM3, LBAS, DLP, SynchroPPP, PPPAPEX, PPPULTRA, NONE }

    
}
