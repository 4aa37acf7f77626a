using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using Lorlerix.Device.Contracts;
using Lorlerix.Device.HostViews;
using Lorlerix.API;

namespace Lorlerix.Device.HostSideAdapters
{
    /// <summary>
    /// Host-side adapter for the positioning-algorithms plug-in. Besides the shared device members,
    /// it forwards inputs, outputs and RTCM message types.
    /// </summary>
    [Serializable()]
    [HostAdapter()]
    public class AlgorithmsContractToViewHostAdapter : DeviceContractToViewHostAdapter, AlgorithmsHostView
    {
        public IAlgorithmsContract contract;
        /// <summary>
        /// Holding this handle keeps the plug-in alive for as long as this adapter exists.
        /// </summary>
        private ContractHandle contractHandle;

        /// <summary>
        /// Provide access to the implementation time UTC
        /// </summary>
        public DateTime UTCTime
        {
            // Read on every access from the plug-in, so each get may make a call across the add-in
            // boundary.
            get { return contract.UTCTime; }
        }

        /// <summary>
        /// Position mode
        /// </summary>
        public PositionMode PositionMode
        {
            get { return contract.PositionMode; }
        }

        /// <summary>
        /// Position service in use
        /// </summary>
        public PositionService PrimaryService
        {
            get { return contract.PrimaryService; }
        }

        /// <summary>
        /// Description of the position service
        /// </summary>
        public string PrimaryServiceDescription
        {
            get { return contract.PrimaryServiceDescription; }
        }

        /// <summary>
        /// Does the environment have a high frequency GNSS?
        /// </summary>
        public bool HasHF
        {
            get { return contract.HasHF; }
        }

        /// <summary>
        /// Does the GNSS device have an INI File?
        /// </summary>
        public bool HasIniFile
        {
            get { return contract.HasIniFile; }
        }

        //
        // constructor
        //
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contract"></param>
        public AlgorithmsContractToViewHostAdapter(IAlgorithmsContract contract) : base(contract)
        {
            this.contract = contract;
            // The handle is taken before the contract is queried, so the contract stays held while
            // its screen is being adapted.
            this.contractHandle = new System.AddIn.Pipeline.ContractHandle(contract);

            // The contract is queried by the assembly-qualified name of INativeHandleContract.
            string strContractTypeName = typeof(INativeHandleContract).AssemblyQualifiedName;
            // The cast assumes the plug-in returns a native-handle contract for its screen.
            INativeHandleContract hwndCon = (INativeHandleContract)contract.QueryContract(strContractTypeName);
            // Wraps the plug-in's native window as a WPF element that the host can place in its
            // layout.
            FrameworkElement element = FrameworkElementAdapters.ContractToViewAdapter(hwndCon);
            Content = element;
        }

        #region IDeviceHostView implementation
        /// <summary>
        /// Open a window
        /// </summary>
        public override void OpenWindow()
        {
            contract.OpenWindow();
        }

        /// <summary>
        /// Send the Commissioning Script
        /// </summary>
        /// <param name="fullReset"></param>
        public override void SendCommissioningScript(bool fullReset)
        {
            contract.SendCommissioningScript(fullReset);
        }

        /// <summary>
        /// Send the Operating Mode Script
        /// </summary>
        /// <param name="fullReset"></param>
        /// <param name="mode"></param>
        public override void SendOperatingModeScript(bool fullReset, string mode)
        {
            contract.SendOperatingModeScript(fullReset, mode);
        }

        /// <summary>
        /// Set the external input to the given value
        /// </summary>
        /// <param name="number"></param>
        /// <param name="enable"></param>
        /// <param name="restartAlgorithms"></param>
        void AlgorithmsHostView.SetExternalInput(int number, bool enable, bool restartAlgorithms)
        {
            contract.SetExternalInput(number, enable, restartAlgorithms);
        }

        /// <summary>
        /// Request the output
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        List<string> AlgorithmsHostView.GetOutput(int number)
        {
            return contract.GetOutput(number);
        }

        /// <summary>
        /// Get the algorithms output
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        string AlgorithmsHostView.GetAlgorithmsOutput(int number)
        {
            return contract.GetAlgorithmsOutput(number);
        }

        /// <summary>
        /// Get the Output List
        /// </summary>
        List<string> AlgorithmsHostView.TheOutputList
        {
            get
            {
                return contract.TheOutputList;
            }
        }

        /// <summary>
        /// Set the RTCM Message Types
        /// </summary>
        /// <param name="types"></param>
        void AlgorithmsHostView.SetRTCMMessageTypes(List<int> types)
        {
            contract.SetRTCMMessageTypes(types);
        }

        /// <summary>
        /// Title
        /// </summary>
        public override string Title
        {
            get
            {
                return contract.Title;
            }
            set
            {
                contract.Title = value;
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return contract.Description; }
        }

        /// <summary>
        /// Manufacturer
        /// </summary>
        public override string Manufacturer
        {
            get { return contract.Manufacturer; }
        }

        /// <summary>
        /// Model
        /// </summary>
        public override string Model
        {
            get { return contract.Model; }
        }

        /// <summary>
        /// Type
        /// </summary>
        public override string Type
        {
            get { return contract.Type; }
        }

        /// <summary>
        /// Slot
        /// </summary>
        public override int Slot
        {
            get
            {
                return contract.Slot;
            }
            set
            {
                contract.Slot = value;
            }
        }

        /// <summary>
        /// Device Type
        /// </summary>
        public override string DevType
        {
            get
            {
                return contract.DevType;
            }
            set
            {
                contract.DevType = value;
            }
        }
        #endregion

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="host"></param>
        public override void Initialize(HostObject host)
        {
            HostObjectViewToContractHostAdapter hostAdapter = new HostObjectViewToContractHostAdapter(host);
            contract.Initialize(hostAdapter);
        }
    }
}
