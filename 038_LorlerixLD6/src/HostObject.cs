using System;
using System.Collections.Generic;
using System.Linq;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.HostViews;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.PE;

namespace Lorlerix.LD6
{
    /// <summary>
    /// The host side the add-ins call back into: ports and services from the device port
    /// mapping, configuration paths from the device manager, module control from the router's
    /// module list, and position requests passed between add-ins.
    /// </summary>
    public class HostObject : Lorlerix.Device.HostViews.HostObject
    {
        private readonly MainPage page;
        private readonly HashSet<int> positionRequesters = new HashSet<int>();

        public HostObject(MainPage page, DataLoggerProxy dataLoggerProxy)
        {
            this.page = page;
            DataLoggerProxy = dataLoggerProxy;
        }

        public override DataLoggerProxy DataLoggerProxy { get; set; }

        public override void ReportThemeChange()
        {
            ThemeController.Instance.loadTheme();
        }

        public override void ShowAlertsWindow()
        {
            new Alerts.AlertSummary(page.AlertsManager).Show();
        }

        public override string GetHost(string deviceType)
        {
            return "localhost";
        }

        public override string GetServiceMachine(string deviceType)
        {
            DeviceType type;
            if (Enum.TryParse(deviceType, true, out type) && (type == DeviceType.Algorithms || type == DeviceType.RTMFVC))
            {
                return Settings.App.RTMFVCServiceMachine;
            }
            return ".";
        }

        public override int GetPort(string deviceType, string portName)
        {
            DeviceType type;
            DevicePort port;
            if (!Enum.TryParse(deviceType, true, out type) || !Enum.TryParse(portName, true, out port))
            {
                return 0;
            }
            DevicePortMapping mapping = DevicePortMapping.PortMappings[type].FirstOrDefault(m => m.DevicePort == port);
            return mapping == null ? 0 : mapping.TcpPort;
        }

        public override string MMIPath
        {
            get { return DeviceManager.Instance.MMIConfigPath; }
        }

        public override string CommonPath
        {
            get { return DeviceManager.Instance.CommonConfigPath; }
        }

        public override IEventLog GetEventLog(string deviceType)
        {
            return EventLogger.TheEventLog;
        }

        public override IDeviceModuleControl GetModuleControl(string deviceID)
        {
            DeviceType type;
            if (!Enum.TryParse(deviceID, true, out type))
            {
                return null;
            }
            int index = TTP.TheModules.GetIndex(type);
            return index < 0 ? null : new DeviceModuleControl(index);
        }

        public override void RequestGNSSResetForAlgorithms()
        {
            foreach (DeviceHostView view in DeviceManager.Instance.DeviceLst)
            {
                if (view.DevType != null && view.DevType.StartsWith("GNSS", StringComparison.OrdinalIgnoreCase))
                {
                    view.PerformResetForAlgorithms();
                }
            }
        }

        /// <summary>
        /// The add-in in the given slot wants positions: every other add-in is asked to send the
        /// positions it has.
        /// </summary>
        public override void RequestPosition(int slot)
        {
            positionRequesters.Add(slot);
            foreach (DeviceHostView view in AllViews())
            {
                if (view.Slot != slot)
                {
                    view.RequestPosition();
                }
            }
        }

        /// <summary>
        /// A position from one add-in goes to each add-in that asked for positions.
        /// </summary>
        public override void NewPosition(double latitude, double longitude)
        {
            foreach (DeviceHostView view in AllViews())
            {
                if (positionRequesters.Contains(view.Slot))
                {
                    view.NewPosition(latitude, longitude);
                }
            }
        }

        /// <summary>
        /// Turns the add-ins' backup configuration scripts on (before an export) or off (after).
        /// </summary>
        public void RequestBackupConfigurationScriptGeneration(bool generate)
        {
            foreach (DeviceHostView view in AllViews())
            {
                if (generate)
                {
                    view.GenerateCurrentConfigurationScript();
                }
                else
                {
                    view.RemoveCurrentConfigurationScript();
                }
            }
        }

        private IEnumerable<DeviceHostView> AllViews()
        {
            return DeviceManager.Instance.DeviceLst
                .Concat(DeviceManager.Instance.MenuLst)
                .Concat(DeviceManager.Instance.AlgorithmLst.OfType<DeviceHostView>());
        }
    }
}
