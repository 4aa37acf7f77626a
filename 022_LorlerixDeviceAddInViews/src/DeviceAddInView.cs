using System;
using System.AddIn.Pipeline;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInAPIs;

namespace Lorlerix.Device.AddInViews
{
    /// <summary>
    /// Base of every device add-in: the control the host shows for the device, and the calls the
    /// host makes on it.
    /// </summary>
    [AddInBase]
    public abstract class DeviceAddInView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The host, set by Initialize.
        /// </summary>
        protected HostObject host;

        /// <summary>
        /// The event log the add-in reports to, set by the add-in in OnInitialize.
        /// </summary>
        protected IEventLog eventLog;

        /// <summary>
        /// The source name the add-in reports under.
        /// </summary>
        protected string logSource;

        /// <summary>
        /// Control of the module the add-in drives, looked up by DevType in Initialize.
        /// </summary>
        protected IDeviceModuleControl moduleControl;

        /// <summary>
        /// The theme last reported by the host.
        /// </summary>
        protected string currentTheme;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ModuleInformationChanged;

        /// <summary>
        /// Raised when the host reports a theme change.
        /// </summary>
        public event EventHandler ThemeChanged;

        public HostObject Host
        {
            get { return host; }
        }

        public IDeviceModuleControl ModuleControl
        {
            get { return moduleControl; }
        }

        public abstract string Title { get; set; }

        public abstract string Description { get; }

        public abstract Version LorlerixAddinVersion { get; }

        public abstract Version LorlerixControllerVersion { get; }

        public abstract string Manufacturer { get; }

        public abstract string Model { get; }

        public abstract string Type { get; }

        public abstract int Slot { get; set; }

        public abstract string DevType { get; set; }

        public abstract IModuleInformation ModuleInfo { get; }

        public virtual string CommissioningScriptPath
        {
            get { return FindCommissioningScript(); }
        }

        public virtual string OperatingModeScriptPath
        {
            get { return FindOperatingModeScript(); }
        }

        /// <summary>
        /// Milliseconds to wait after the module is powered on before it is commissioned.
        /// </summary>
        protected virtual int DelayAfterPowerOn
        {
            get { return 0; }
        }

        /// <summary>
        /// Hands the host to the add-in, then lets the add-in start.
        /// </summary>
        public void Initialize(HostObject hostObj)
        {
            host = hostObj;
            moduleControl = host.GetModuleControl(DevType);
            OnInitialize();
        }

        protected abstract void OnInitialize();

        public abstract void OpenWindow();

        public abstract void SendCommissioningScript(bool fullReset);

        public virtual void SendOperatingModeScript(bool fullReset, string mode)
        {
        }

        public virtual void SendCardInitialisationScript(bool fullReset)
        {
        }

        public virtual void PerformResetForAlgorithms()
        {
        }

        public abstract ILoggerSet GetDataLogger();

        public virtual void GenerateCurrentConfigurationScript()
        {
        }

        public virtual void RemoveCurrentConfigurationScript()
        {
        }

        public virtual bool RequestPosition()
        {
            return false;
        }

        public virtual void NewPosition(double latitude, double longitude)
        {
        }

        /// <summary>
        /// Keeps the new theme, tells the add-in's pages, then the add-in itself.
        /// </summary>
        public void ThemeChangeReported(string newTheme)
        {
            currentTheme = newTheme;
            EventHandler handler = ThemeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            OnThemeChangeReported(newTheme);
        }

        protected virtual void OnThemeChangeReported(string newTheme)
        {
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void ModuleInformationChangeReported()
        {
            EventHandler handler = ModuleInformationChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The version of the add-in assembly, and of the controller assembly of the given name,
        /// loaded or lying beside the add-in (null when neither).
        /// </summary>
        protected AssemblyVersions GetAssemblyVersions(Assembly addin, string controllerName)
        {
            AssemblyVersions versions = new AssemblyVersions();
            versions.addin = addin.GetName().Version;
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loaded.GetName().Name == controllerName)
                {
                    versions.controller = loaded.GetName().Version;
                    return versions;
                }
            }
            string controllerPath = Path.Combine(Path.GetDirectoryName(addin.Location), controllerName + ".dll");
            if (File.Exists(controllerPath))
            {
                versions.controller = AssemblyName.GetAssemblyName(controllerPath).Version;
            }
            return versions;
        }

        private string AddinName
        {
            get { return GetType().Assembly.GetName().Name; }
        }

        /// <summary>
        /// A file of this add-in: the unit's own copy in the MMI folder ("addin.name") when there
        /// is one, else the one in the add-in's folder.
        /// </summary>
        protected string FindAddinFile(string name)
        {
            string unitFile = Path.Combine(host.MMIPath, AddinName + "." + name);
            if (File.Exists(unitFile))
            {
                return unitFile;
            }
            return Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), name);
        }

        protected string FindAddinConfig()
        {
            return FindAddinFile(Path.GetFileName(GetType().Assembly.Location) + ".config");
        }

        protected string FindCommissioningScript()
        {
            return FindAddinFile("Commissioning.script");
        }

        protected string FindOperatingModeScript()
        {
            return FindAddinFile("OperatingMode.script");
        }

        /// <summary>
        /// Where the script that restores the unit's current configuration is kept.
        /// </summary>
        protected string ConfigRecoveryScript()
        {
            return Path.Combine(host.MMIPath, AddinName + ".Recovery.script");
        }

        /// <summary>
        /// The recovery script when one was made, else the commissioning script.
        /// </summary>
        protected string FindBackupOrCommissioningScript()
        {
            string recovery = ConfigRecoveryScript();
            return File.Exists(recovery) ? recovery : FindCommissioningScript();
        }

        protected void RemoveAnyRecoveryScript()
        {
            string recovery = ConfigRecoveryScript();
            if (File.Exists(recovery))
            {
                File.Delete(recovery);
            }
        }
    }
}
