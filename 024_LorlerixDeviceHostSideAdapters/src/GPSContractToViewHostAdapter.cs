/*
 * Wraps a GPS add-in's IGPSContract so the host can treat it as a GPSHostView. The constructor
 * holds the contract alive, fetches the add-in's user interface across the boundary as a WPF
 * element and shows it as this adapter's content. Commands and properties are then passed straight
 * to the contract. Initialize gives the add-in a contract-side wrapper of the host object, so the
 * add-in can call back into the host.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using Lorlerix.Device.Contracts;
using Lorlerix.Device.HostViews;

namespace Lorlerix.Device.HostSideAdapters
{
    /// <summary>
    /// HostAdapterAttribute marks this class so the add-in pipeline can find it when it builds a
    /// pipeline to a GPS host view.
    /// </summary>
    [Serializable()]
    [HostAdapter()]
    public class GPSContractToViewHostAdapter : DeviceContractToViewHostAdapter, GPSHostView
    {
        /// <summary>
        /// Every forwarding member reads this field at call time, so assigning it later sends all
        /// calls to the new contract.
        /// </summary>
        public IGPSContract contract;
        /// <summary>
        /// Nothing reads this field. Keeping the ContractHandle referenced keeps its lifetime token
        /// on the contract, so the add-in is not released while this adapter lives.
        /// </summary>
        private ContractHandle contractHandle;

        //
        // constructor
        //
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contract"></param>
        public GPSContractToViewHostAdapter(IGPSContract contract)
            : base(contract)
        {
            this.contract = contract;
            // The handle is taken straight away, before the UI query, so the add-in's lifetime is
            // tied to this adapter.
            this.contractHandle = new System.AddIn.Pipeline.ContractHandle(contract);

            string strContractTypeName = typeof(INativeHandleContract).AssemblyQualifiedName;
            // The add-in exposes its UI as a separate contract, found by the assembly-qualified
            // name of INativeHandleContract. The direct cast throws InvalidCastException if some
            // other contract type comes back.
            INativeHandleContract hwndCon = (INativeHandleContract)contract.QueryContract(strContractTypeName);
            // Turns the native-handle contract into a FrameworkElement that hosts the add-in's UI
            // in the host's WPF tree.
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
            // Each call makes a new wrapper around the host view, so the add-in receives an
            // IHostObjectContract it can use across the boundary.
            HostObjectViewToContractHostAdapter hostAdapter = new HostObjectViewToContractHostAdapter(host);
            contract.Initialize(hostAdapter);
        }
    }
}
