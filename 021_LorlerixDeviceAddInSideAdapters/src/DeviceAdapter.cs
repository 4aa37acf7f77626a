/*
 * Exposes a DeviceAddInView to the host through IDeviceContract. The constructor subscribes to the
 * view's two events and passes each one on unchanged, with the view as sender. Nearly every
 * contract member simply calls the view. Two members convert between pipeline types: QueryContract
 * turns the view into a native-handle contract the first time one is asked for, and Initialize
 * wraps the host contract in an adapter so the view receives a HostObject.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.ComponentModel;

using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Contracts;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.AddInSideAdapters
{
    /// <summary>
    ///  Adapts a device add-in view to IDeviceContract; its visual part is handed to the host as
    ///  an INativeHandleContract.
    /// </summary>
    [AddInAdapter]
    public class DeviceAdapter : ContractBase, IDeviceContract
    {
        /// <summary>
        /// Set once in the constructor; every contract member reads or calls it.
        /// </summary>
        private DeviceAddInView view;
        /// <summary>
        /// Null until the first INativeHandleContract query, then the same object is returned every
        /// time.
        /// </summary>
        private INativeHandleContract visual;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ModuleInformationChanged;

        // constructor
        public DeviceAdapter(DeviceAddInView view)
        {
            this.view = view;
            // Once subscribed, the view's events reach the host through the two relay handlers
            // below.
            view.PropertyChanged += view_PropertyChanged;
            view.ModuleInformationChanged += view_ModuleInformationChanged;
        }

        void view_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The view's own sender and arguments are passed through as they are, so the host
                // sees the view as the source.
                handler(sender, e);
            }
        }

        void view_ModuleInformationChanged(object sender, EventArgs e)
        {
            EventHandler handler = ModuleInformationChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Asked for an INativeHandleContract, returns the view's visual part. The view is adapted
        /// once, and the same contract is returned to every later query.
        /// </summary>
        public override IContract QueryContract(string contractIdentifier)
        {
            // The identifier must equal the assembly-qualified type name exactly, as an ordinal
            // string match; any other spelling falls through to the base.
            if (contractIdentifier.Equals(typeof(INativeHandleContract).AssemblyQualifiedName))
            {
                if (visual == null)
                {
                    visual = FrameworkElementAdapters.ViewToContractAdapter(view);
                }
                return visual;
            }
            // Every other identifier is answered by ContractBase.
            return base.QueryContract(contractIdentifier);
        }

        #region IDeviceContract Members

        public string Title
        {
            get { return view.Title; }
            set { view.Title = value; }
        }

        public string Description
        {
            get { return view.Description; }
        }

        public Version LorlerixAddinVersion
        {
            get { return view.LorlerixAddinVersion; }
        }

        public Version LorlerixControllerVersion
        {
            get { return view.LorlerixControllerVersion; }
        }

        public string Manufacturer
        {
            get { return view.Manufacturer; }
        }

        public string Model
        {
            get { return view.Model; }
        }

        public string Type
        {
            get { return view.Type; }
        }

        public int Slot
        {
            get { return view.Slot; }
            set { view.Slot = value; }
        }

        public string DevType
        {
            get { return view.DevType; }
            set { view.DevType = value; }
        }

        /// <summary>
        /// In the base view this is the unit's own copy in the MMI folder when one exists,
        /// otherwise the copy in the add-in's folder.
        /// </summary>
        public string CommissioningScriptPath
        {
            get { return view.CommissioningScriptPath; }
        }

        public string OperatingModeScriptPath
        {
            get { return view.OperatingModeScriptPath; }
        }

        public IModuleInformation ModuleInfo
        {
            get { return view.ModuleInfo; }
        }

        public void OpenWindow()
        {
            view.OpenWindow();
        }

        public void Initialize(IHostObjectContract host)
        {
            // The view stores the adapted host, looks up its module control by DevType, and only
            // then runs the add-in's own OnInitialize, so DevType must already be valid here.
            view.Initialize(new HostObjectContractToViewAddInAdapter(host));
        }

        public void SendCommissioningScript(bool fullReset)
        {
            // fullReset is passed through unchanged; what it does is up to the add-in.
            view.SendCommissioningScript(fullReset);
        }

        /// <summary>
        /// The base view's version does nothing; only add-ins that override it act on the mode.
        /// </summary>
        public void SendOperatingModeScript(bool fullReset, string mode)
        {
            view.SendOperatingModeScript(fullReset, mode);
        }

        public void SendCardInitialisationScript(bool fullReset)
        {
            view.SendCardInitialisationScript(fullReset);
        }

        public void PerformResetForAlgorithms()
        {
            view.PerformResetForAlgorithms();
        }

        public ILoggerSet GetDataLogger()
        {
            return view.GetDataLogger();
        }

        public void GenerateCurrentConfigurationScript()
        {
            view.GenerateCurrentConfigurationScript();
        }

        public void RemoveCurrentConfigurationScript()
        {
            view.RemoveCurrentConfigurationScript();
        }

        public void ThemeChangeReported(string newTheme)
        {
            view.ThemeChangeReported(newTheme);
        }

        public bool RequestPosition()
        {
            return view.RequestPosition();
        }

        public void NewPosition(double latitude, double longitude)
        {
            view.NewPosition(latitude, longitude);
        }

        #endregion
    }
}
