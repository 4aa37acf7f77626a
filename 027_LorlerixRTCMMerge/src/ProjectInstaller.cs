/*
 * Registers the program as a Windows service that runs as LocalSystem, starts automatically, and
 * takes its name and description from TheService.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;


namespace Lorlerix.RTCMMerge
{
    /// <summary>
    /// RunInstaller(true) lets install tools such as installutil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller processInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller() {
            InitializeComponent();
        }

        protected void InitializeComponent() {
            this.processInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            // *** Process Installer
            processInstaller.Account = ServiceAccount.LocalSystem;
            processInstaller.Password = null;
            processInstaller.Username = null;
            // *** Service Installer
            serviceInstaller.ServiceName = TheService.TheServiceName; // must be the same as in service
            serviceInstaller.Description = TheService.TheServiceDesc;
            serviceInstaller.StartType = ServiceStartMode.Automatic; 

            // *** Add installers to collection.
            Installers.AddRange(new Installer[] {
                processInstaller, serviceInstaller
            });
        }

    }
}
