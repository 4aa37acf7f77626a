using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

namespace RTCMMerge.Tests
{
    /// <summary>
    /// Test receiver object for the stub to serve: the API's module, watchdog and observation
    /// classes, and a control whose settings record what was set on them from outside and whose
    /// direct link hands each message sent to it to ExternalMessage. Lorlerix.API.GNSS.Tests links it too.
    /// </summary>
    class ReceiverDevice : IGNSSDeviceController
    {
        /// <summary>
        /// Public fields let a test reach and change the concrete objects directly, while the
        /// interface properties below hand the same instances to the API.
        /// </summary>
        public OemSixModuleInformation ModuleInfo = new OemSixModuleInformation();
        public WatchDogBase Dog = new WatchDogBase(true);
        public ReceiverControl Settings = new ReceiverControl();
        public Observation Obs = new Observation();

        public IModuleInformation Module { get { return ModuleInfo; } }
        public IWatchDog WatchDog { get { return Dog; } }
        public IControl Control { get { return Settings; } }
        /// <summary>
        /// Explicit implementation for IGNSSDevice, whose Control is the viewer type; it returns
        /// the same Settings object as the public Control.
        /// </summary>
        IControlViewer IGNSSDevice.Control { get { return Settings; } }
        /// <summary>
        /// Position is read from the observation, so replacing Obs changes both Position and
        /// Observation.
        /// </summary>
        public IPosition Position { get { return Obs.Position; } }
        public IObservation Observation { get { return Obs; } }
    }

    class ReceiverControl : IControl
    {
        /// <summary>
        /// Names of settings changed from outside, in the order the change events fired; a name is
        /// added again on each further change.
        /// </summary>
        public List<string> SetFromOutside = new List<string>();
        /// <summary>
        /// Serves both as the IDeviceDirect of the control and as the IDeviceListener of the
        /// viewer, so both views share one link.
        /// </summary>
        public SimpleDeviceDirect Direct = new SimpleDeviceDirect();

        /// <summary>
        /// Starts at 10 degrees. Like snrMask, which starts at 30, it is public so a test can set
        /// or read it directly.
        /// </summary>
        public DataItem<Degree> pvtElevMask = new DataItem<Degree>(new Degree(10));
        public DataItem<int> snrMask = new DataItem<int>(30);
        DataItem<Degree> trackingElevMask = new DataItem<Degree>(), psrElevMask = new DataItem<Degree>(),
            pppElevMask = new DataItem<Degree>(), headOffset = new DataItem<Degree>();
        DataItem<double> dopMask = new DataItem<double>();
        DataItem<int> precision = new DataItem<int>();
        DataItem<uint> dqi = new DataItem<uint>();
        DataItem<PPPSolutionType> pppType = new DataItem<PPPSolutionType>();
        /// <summary>
        /// Each string item is created with a start value, unlike the items above, which use the
        /// parameterless constructor.
        /// </summary>
        DataItem<string> accessCode = new DataItem<string>(""), pvtMode = new DataItem<string>(""),
            com4 = new DataItem<string>(""), rtk = new DataItem<string>(""), sbas = new DataItem<string>(""),
            com1 = new DataItem<string>(""), com2 = new DataItem<string>(""), com2InOut = new DataItem<string>(""),
            rtcm2 = new DataItem<string>(""), nmeaMsg = new DataItem<string>("");

        /// <summary>
        /// Hooks only the two public items, so changes from outside to any other setting leave
        /// SetFromOutside unchanged.
        /// </summary>
        public ReceiverControl()
        {
            pvtElevMask.ChangedFromOutside += (s, e) => SetFromOutside.Add("PvtElevMask");
            snrMask.ChangedFromOutside += (s, e) => SetFromOutside.Add("SNRMask");
        }

        /// <summary>
        /// Add and remove do nothing, so handlers are dropped and this event never fires.
        /// </summary>
        public event ParserBlockHandler ParserOutput { add { } remove { } }

        public IDataItemConfig<Degree> PvtElevMask { get { return pvtElevMask; } }
        public IDataItemConfig<Degree> TrackingElevMask { get { return trackingElevMask; } }
        public IDataItemConfig<double> DOPMask { get { return dopMask; } }
        public IDataItemConfig<int> SNRMask { get { return snrMask; } }
        public IDataItemConfig<int> Precision { get { return precision; } }
        public IDeviceDirect Device { get { return Direct; } }
        /// <summary>
        /// Port, PPS and ObsControl have no backing object and return null in both views.
        /// </summary>
        public IPortsConfig Port { get { return null; } }
        public IPPSParametersConfig PPS { get { return null; } }
        public IDataItemConfig<string> AccessCode { get { return accessCode; } }
        public IObsControl ObsControl { get { return null; } }
        public IDataItemConfig<string> PVTMode { get { return pvtMode; } }
        public IDataItemConfig<string> COM4BaudRate { get { return com4; } }
        public IDataItemConfig<PPPSolutionType> PPPType { get { return pppType; } }
        public IDataItemConfig<string> RTKEnabled { get { return rtk; } }
        public IDataItemConfig<Degree> PSRElevMask { get { return psrElevMask; } }
        public IDataItemConfig<Degree> PPPElevMask { get { return pppElevMask; } }
        public IDataItemConfig<uint> DQI { get { return dqi; } }
        public IDataItemConfig<string> SBASMode { get { return sbas; } }
        public IDataItemConfig<string> COM1BaudRate { get { return com1; } }
        public IDataItemConfig<string> COM2BaudRate { get { return com2; } }
        public IDataItemConfig<string> Com2DataInOut { get { return com2InOut; } }
        public IDataItemConfig<string> RTCMv2Compatibility { get { return rtcm2; } }
        public IDataItemConfig<string> NmeaMsg { get { return nmeaMsg; } }
        public IDataItemConfig<Degree> HeadOffset { get { return headOffset; } }

        /// <summary>
        /// The viewer properties return the same DataItem instances as the config properties above,
        /// so the two interfaces always agree.
        /// </summary>
        IDataItem<Degree> IControlViewer.PvtElevMask { get { return pvtElevMask; } }
        IDataItem<Degree> IControlViewer.TrackingElevMask { get { return trackingElevMask; } }
        IDataItem<double> IControlViewer.DOPMask { get { return dopMask; } }
        IDataItem<int> IControlViewer.SNRMask { get { return snrMask; } }
        IDataItem<int> IControlViewer.Precision { get { return precision; } }
        IDeviceListener IControlViewer.Device { get { return Direct; } }
        IPorts IControlViewer.Port { get { return null; } }
        IPPSParameters IControlViewer.PPS { get { return null; } }
        IDataItem<string> IControlViewer.AccessCode { get { return accessCode; } }
        IDataItem<PPPSolutionType> IControlViewer.PPPType { get { return pppType; } }
        IDataItem<string> IControlViewer.PVTMode { get { return pvtMode; } }
        IDataItem<string> IControlViewer.RTKEnabled { get { return rtk; } }
        IDataItem<string> IControlViewer.COM4BaudRate { get { return com4; } }
        IDataItem<Degree> IControlViewer.PSRElevMask { get { return psrElevMask; } }
        IDataItem<Degree> IControlViewer.PPPElevMask { get { return pppElevMask; } }
        IDataItem<uint> IControlViewer.DQI { get { return dqi; } }
        IDataItem<string> IControlViewer.SBASMode { get { return sbas; } }
        IDataItem<string> IControlViewer.COM1BaudRate { get { return com1; } }
        IDataItem<string> IControlViewer.COM2BaudRate { get { return com2; } }
        IDataItem<string> IControlViewer.Com2DataInOut { get { return com2InOut; } }
        IDataItem<string> IControlViewer.RTCMv2Compatibility { get { return rtcm2; } }
        IDataItem<string> IControlViewer.NmeaMsg { get { return nmeaMsg; } }
        IDataItem<Degree> IControlViewer.HeadOffset { get { return headOffset; } }
    }
}
