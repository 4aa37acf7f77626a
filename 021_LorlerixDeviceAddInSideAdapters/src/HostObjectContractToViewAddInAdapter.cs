/*
 * Gives add-in code a HostObject that it can call like a local object, while every override
 * forwards to an IHostObjectContract from the host side. The constructor stores the contract and
 * wraps it in a ContractHandle, which takes a lifetime token on the contract so it stays alive
 * while this adapter exists. Setters and methods pass values through unchanged, and getters return
 * whatever the contract returns, so no host state is copied or held here.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;

using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Contracts;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInAPIs;

namespace Lorlerix.Device.AddInSideAdapters
{
    public class HostObjectContractToViewAddInAdapter : HostObject
    {
        private IHostObjectContract contract;
        /// <summary>
        /// Holding the handle in a field keeps the lifetime token acquired in the constructor in
        /// place for as long as this adapter is reachable.
        /// </summary>
        private ContractHandle handle;

        public HostObjectContractToViewAddInAdapter(IHostObjectContract contract)
        {
            this.contract = contract;
            // The explicit cast to IContract is what the ContractHandle constructor needs; a
            // contract object that does not implement IContract makes construction throw
            // InvalidCastException.
            this.handle = new ContractHandle((IContract)contract);
        }

        /// <summary>
        /// The field has no setter, so every override below uses the contract given at
        /// construction.
        /// </summary>
        public IHostObjectContract Contract
        {
            get { return contract; }
        }

        public override void ReportThemeChange()
        {
            this.Contract.ReportThemeChange();
        }

        public override void ShowAlertsWindow()
        {
            this.Contract.ShowAlertsWindow();
        }

        public override string GetHost(string deviceType)
        {
            return this.Contract.GetHost(deviceType);
        }

        public override string GetServiceMachine(string deviceType)
        {
            return this.Contract.GetServiceMachine(deviceType);
        }

        public override int GetPort(string deviceType, string portName)
        {
            return this.Contract.GetPort(deviceType, portName);
        }

        public override string MMIPath
        {
            get { return this.Contract.MMIPath; }
        }

        public override string CommonPath
        {
            get
            {
                return this.Contract.CommonPath;
            }
        }

        /// <summary>
        /// The getter and setter both go straight to the contract, so a value set here is read back
        /// only as the host side returns it.
        /// </summary>
        public override string UnitID
        {
            get
            {
                return this.Contract.UnitID;
            }
            set
            {
                this.Contract.UnitID = value;
            }
        }

        public override DateTime UTCTime
        {
            get
            {
                return this.Contract.UTCTime;
            }
            set
            {
                this.Contract.UTCTime = value;
            }
        }
        
        public override List<int> RTCMMessageTypes
        {
            get
            {
                return this.Contract.RTCMMessageTypes;
            }
            set
            {
                this.Contract.RTCMMessageTypes = value;
            }
        }

        public override string ServiceType
        {
            get
            {
                return this.Contract.ServiceType;
            }
            set
            {
                this.Contract.ServiceType = value;
            }
        }

        /// <summary>
        /// The IEventLog comes back from the contract as is, with no extra adapter placed around
        /// it.
        /// </summary>
        public override IEventLog GetEventLog(string deviceType)
        {
            return this.Contract.GetEventLog(deviceType);
        }

        public override IDeviceModuleControl GetModuleControl(string deviceID)
        {
            return this.Contract.GetModuleControl(deviceID);
        }

        public override void RequestExternalApp(string appID)
        {
            this.Contract.RequestExternalApp(appID);
        }

        public override void RequestGNSSResetForAlgorithms()
        {
            this.Contract.RequestGNSSResetForAlgorithms();
        }

        public override void RequestPosition(int slot)
        {
            this.Contract.RequestPosition(slot);
        }

        /// <summary>
        /// The coordinates are forwarded as given; no range check on latitude or longitude happens
        /// on this side.
        /// </summary>
        public override void NewPosition(double latitude, double longitude)
        {
            this.Contract.NewPosition(latitude, longitude);
        }
    }
}
