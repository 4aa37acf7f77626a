using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.ComponentModel;
using Lorlerix.Device.Contracts;
using Lorlerix.Device.HostViews;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.HostSideAdapters
{
    /// <summary>
    /// HostAdapter marks this type so the add-in pipeline can find it as the host-side adapter
    /// between IDeviceContract and DeviceHostView.
    /// </summary>
    [Serializable]
    [HostAdapter]
    public class DeviceContractToViewHostAdapter : DeviceHostView
    {
        /// <summary>
        /// Adapts a 3rd party contract (which is on the far side of a remote boundary) to the view that is
        /// hosted in-process within the host application's process.
        /// </summary>
        /// <param name="contract"></param>
        public DeviceContractToViewHostAdapter(IDeviceContract contract)
        {
            this.contract = contract;

            // Holding a ContractHandle keeps a lifetime token on the add-in contract, so the
            // add-in stays loaded for as long as this adapter lives. The field is kept only so the
            // handle is not collected early.
            contractHandle = new ContractHandle(contract);
            // The contract is asked for its visual part by the assembly-qualified name of
            // INativeHandleContract, and that part is turned into a WPF element hosted as this
            // view's Content.
            string typeName = typeof(INativeHandleContract).AssemblyQualifiedName;
            INativeHandleContract h = (INativeHandleContract)contract.QueryContract(typeName);
            this.Content = FrameworkElementAdapters.ContractToViewAdapter(h);

            // Handlers are attached last, after the visual content is set up, so change
            // notifications from the add-in reach listeners of this view.
            contract.PropertyChanged += contract_PropertyChanged;
            contract.ModuleInformationChanged += contract_ModuleInformationChanged;
        }

        /// <summary>
        /// The original sender is passed on unchanged, so listeners see the contract-side object
        /// and not this adapter. With no subscribers, the notification is dropped.
        /// </summary>
        void contract_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, e);
        }

        /// <summary>
        /// Unlike PropertyChanged, this event is re-raised with this adapter as the sender, so
        /// listeners get the host view they hold.
        /// </summary>
        void contract_ModuleInformationChanged(object sender, EventArgs e)
        {
            if (ModuleInformationChanged != null)
                ModuleInformationChanged(this, e);
        }

        #region public virtual functions

        /// <summary>
        /// Invokes the add-in's OpenWindow method.
        /// </summary>
        public override void OpenWindow()
        {
            contract.OpenWindow();
        }

        /// <summary>
        /// Method to send commissioning script to the Device.
        /// </summary>
        /// <param name="fullReset">If TRUE, performs a full reset otherwise a standard reset.</param>
        public override void SendCommissioningScript(bool fullReset)
        {
            contract.SendCommissioningScript(fullReset);
        }

        /// <summary>
        /// Method to send operating mode script to the Device
        /// </summary>
        /// <param name="fullReset">If TRUE, performs a full reset otherwise a standard reset.</param>
        /// <param name="mode">
        /// Operating mode to fetch script for.
        /// </param>
        public override void SendOperatingModeScript(bool fullReset, string mode)
        {
            contract.SendOperatingModeScript(fullReset, mode);
        }

        /// <summary>
        /// Method to send Card initialisation script to the Device.
        /// </summary>
        /// <param name="fullReset">If TRUE, performs a full reset otherwise a standard reset.</param>
        public override void SendCardInitialisationScript(bool fullReset)
        {
            contract.SendCardInitialisationScript(fullReset);
        }

        /// <summary>
        /// Method to Perform Reset for Algorithms
        /// </summary>
        public override void PerformResetForAlgorithms()
        {
            contract.PerformResetForAlgorithms();
        }

        #endregion

        #region public override properties
        /// <summary>
        /// Provides read/write access to the Title property.
        /// </summary>
        public override string Title
        {
            // Properties are not cached, so each read or write goes to the add-in through the
            // contract.
            get { return contract.Title; }
            set { contract.Title = value; }
        }

        /// <summary>
        /// Provides read access to the Description property.
        /// </summary>
        public override string Description
        {
            get { return contract.Description; }
        }

        /// <summary>
        /// Read only property of LorlerixAddin Version.
        /// </summary>
        public override Version LorlerixAddinVersion
        {
            get { return contract.LorlerixAddinVersion; }
        }

        /// <summary>
        /// Read only property of LorlerixController Version.
        /// </summary>
        public override Version LorlerixControllerVersion
        {
            get { return contract.LorlerixControllerVersion; }
        }

        /// <summary>
        /// Provides read access to the Manufacturer property.
        /// </summary>
        public override string Manufacturer
        {
            get { return contract.Manufacturer; }
        }

        /// <summary>
        /// Provides read access to the Model property.
        /// </summary>
        public override string Model
        {
            get { return contract.Model; }
        }

        /// <summary>
        /// Provides read access to the Type property.
        /// </summary>
        public override string Type
        {
            get { return contract.Type; }
        }

        /// <summary>
        /// Provides read/write access to the Slot property.
        /// </summary>
        public override int Slot
        {
            get { return contract.Slot; }
            set { contract.Slot = value; }
        }

        /// <summary>
        /// Provides read/write access to the device supported devtype.
        /// </summary>
        public override string DevType
        {
            get { return contract.DevType; }
            set { contract.DevType = value; }
        }

        /// <summary>
        /// Provides read access to the CommissioningScriptPath property.
        /// </summary>
        public override string CommissioningScriptPath
        {
            get { return contract.CommissioningScriptPath; }
        }

        /// <summary>
        /// Provides read access to the OperatingModeScriptPath property.
        /// </summary>
        public override string OperatingModeScriptPath
        {
            get { return contract.OperatingModeScriptPath; }
        }

        /// <summary>
        /// Provides read access to the ModuleInfo property.
        /// </summary>
        public override IModuleInformation ModuleInfo
        {
            get { return contract.ModuleInfo; }
        }

        #endregion

        /// <summary>
        /// Supply an interface though which the view can talk to its container.
        /// This needs to be supplied before the view is placed inside its container.
        /// </summary>
        /// <param name="host"></param>
        public override void Initialize(HostObject host)
        {
            // The host object is wrapped in a view-to-contract adapter so it can be handed across
            // the add-in boundary through the contract.
            HostObjectViewToContractHostAdapter adaptedHost =
                new HostObjectViewToContractHostAdapter(host);
            contract.Initialize(adaptedHost);
        }

        public override ILoggerSet GetDataLogger()
        {
            return contract.GetDataLogger();
        }

        public override void GenerateCurrentConfigurationScript()
        {
            contract.GenerateCurrentConfigurationScript();
        }

        public override void RemoveCurrentConfigurationScript()
        {
            contract.RemoveCurrentConfigurationScript();
        }

        public override void ThemeChangeReported(string newTheme)
        {
            contract.ThemeChangeReported(newTheme);
        }

        /// <summary>
        /// The add-in's result is returned unchanged.
        /// </summary>
        public override bool RequestPosition()
        {
            return contract.RequestPosition();
        }

        public override void NewPosition(double latitude, double longitude)
        {
            contract.NewPosition(latitude, longitude);
        }

        public override event PropertyChangedEventHandler PropertyChanged;

        public override event EventHandler ModuleInformationChanged;

        private IDeviceContract contract;
        private ContractHandle contractHandle;
    }
}
