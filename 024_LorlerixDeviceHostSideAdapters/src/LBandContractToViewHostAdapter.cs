/*
 * Wraps an L-band add-in's ILBandContract as an LBandHostView for the host. The constructor holds
 * the contract alive, fetches the add-in's UI through INativeHandleContract and shows it as this
 * adapter's content. Commands and properties then forward to the contract. This adapter adds a
 * card-initialisation script command and a read-only unit ID.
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
    [Serializable()]
    [HostAdapter()]
    public class LBandContractToViewHostAdapter : DeviceContractToViewHostAdapter, LBandHostView
    {
        /// <summary>
        /// All forwarding members read this field at call time, so replacing it redirects every
        /// call.
        /// </summary>
        public ILBandContract contract;
        /// <summary>
        /// Nothing reads this field. Keeping it referenced holds the lifetime token the handle took
        /// on the contract, so the add-in stays loaded as long as this adapter does.
        /// </summary>
        private ContractHandle contractHandle;

        /// <summary>
        /// Provide access to the unit ID
        /// </summary>
        public string UnitID
        {
            // Read-only here and taken from the contract's UnitId. The host-object adapter's
            // settable UnitID comes from the host instead.
            get { return contract.UnitId; }
        }

        //
        // constructor
        //
        public LBandContractToViewHostAdapter(ILBandContract contract)
            : base(contract)
        {
            this.contract = contract;
            this.contractHandle = new System.AddIn.Pipeline.ContractHandle(contract);

            string strContractTypeName = typeof(INativeHandleContract).AssemblyQualifiedName;
            // The add-in's UI is a separate contract, looked up by the assembly-qualified name of
            // INativeHandleContract. The direct cast throws InvalidCastException if a different
            // contract type is returned.
            INativeHandleContract hwndCon = (INativeHandleContract)contract.QueryContract(strContractTypeName);
            // Converts the native-handle contract into a FrameworkElement, so the add-in's window
            // can sit inside the host's WPF tree.
            FrameworkElement element = FrameworkElementAdapters.ContractToViewAdapter(hwndCon);
            Content = element;
        }

        #region IDeviceHostView implementation
        public override void OpenWindow()
        {
            contract.OpenWindow();
        }

        public override void SendCommissioningScript(bool fullReset)
        {
            contract.SendCommissioningScript(fullReset);
        }

        public override void SendOperatingModeScript(bool fullReset, string mode)
        {
            contract.SendOperatingModeScript(fullReset, mode);
        }

        public override void SendCardInitialisationScript(bool fullReset)
        {
            // fullReset is passed through unchanged; what a reset means is up to the add-in.
            contract.SendCardInitialisationScript(fullReset);
        }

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

        public override string Description
        {
            get { return contract.Description; }
        }

        public override string Manufacturer
        {
            get { return contract.Manufacturer; }
        }

        public override string Model
        {
            get { return contract.Model; }
        }

        public override string Type
        {
            get { return contract.Type; }
        }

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

        public override void Initialize(HostObject host)
        {
            // A fresh IHostObjectContract wrapper around the host is built on each call and handed
            // to the add-in, so the add-in can call back into the host.
            HostObjectViewToContractHostAdapter hostAdapter = new HostObjectViewToContractHostAdapter(host);
            contract.Initialize(hostAdapter);
        }
    }
}
