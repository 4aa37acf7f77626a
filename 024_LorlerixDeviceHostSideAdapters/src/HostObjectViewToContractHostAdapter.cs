/*
 * Exposes the host's HostObject view to add-ins as an IHostObjectContract. Each member forwards
 * its arguments or value unchanged to the wrapped view, in both directions for the settable
 * properties. Device adapters build one in Initialize and pass it to their add-in.
 */
using System;
using System.Collections.Generic;
using System.AddIn.Pipeline;
using System.AddIn.Contract;
using Lorlerix.Device.Contracts;
using Lorlerix.Device.HostViews;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInAPIs;

namespace Lorlerix.Device.HostSideAdapters
{
    /// <summary>
    /// ContractBase supplies the general IContract behaviour, such as lifetime tokens and
    /// QueryContract, so this class only adds the host-object members.
    /// </summary>
    public class HostObjectViewToContractHostAdapter : ContractBase, IHostObjectContract
    {
        /// <summary>
        /// The constructor does not check for null. With a null view, every member throws
        /// NullReferenceException on first use.
        /// </summary>
        private HostObject view;

        //
        // constructor
        //
        public HostObjectViewToContractHostAdapter(HostObject view)
        {
            this.view = view;
        }

        #region IContract implementation
        public void ReportThemeChange()
        {
            view.ReportThemeChange();
        }

        public void ShowAlertsWindow()
        {
            view.ShowAlertsWindow();
        }

        public string GetHost(string deviceType)
        {
            return view.GetHost(deviceType);
        }

        public string GetServiceMachine(string deviceType)
        {
            return view.GetServiceMachine(deviceType);
        }

        public int GetPort(string deviceType, string portName)
        {
            return view.GetPort(deviceType, portName);
        }

        public string MMIPath
        {
            get { return view.MMIPath; }
        }

        public string CommonPath
        {
            get { return view.CommonPath; }
        }

        public string UnitID
        {
            get
            {
                return view.UnitID;
            }

            // Setting this through the contract writes straight into the host view, so an add-in
            // can change the host's unit ID.
            set
            {
                view.UnitID = value;
            }
        }

        public DateTime UTCTime
        {
            get
            {
                return view.UTCTime;
            }

            // Add-ins can push a time value into the host here. No checking or conversion happens
            // in this adapter.
            set
            {
                view.UTCTime = value;
            }
        }

        public List<int> RTCMMessageTypes
        {
            get
            {
                return view.RTCMMessageTypes;
            }

            set
            {
                // The list reference is passed to the view as given, with no copying or checking
                // in this adapter.
                view.RTCMMessageTypes = value;
            }
        }

        public string ServiceType
        {
            get
            {
                return view.ServiceType;
            }

            set
            {
                view.ServiceType = value;
            }
        }

        public IEventLog GetEventLog(string deviceType)
        {
            return view.GetEventLog(deviceType);
        }

        public IDeviceModuleControl GetModuleControl(string deviceID)
        {
            return view.GetModuleControl(deviceID);
        }

        public void RequestExternalApp(string appID)
        {
            view.RequestExternalApp(appID);
        }

        public void RequestGNSSResetForAlgorithms()
        {
            view.RequestGNSSResetForAlgorithms();
        }

        public void RequestPosition(int slot)
        {
            view.RequestPosition(slot);
        }       

        public void NewPosition(double latitude, double longitude)
        {
            view.NewPosition(latitude, longitude);
        }
        #endregion
    }
}
