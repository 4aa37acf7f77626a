/*
 * Registers the service named by TheService to run as LocalSystem with a manual start type.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace Lorlerix.SolviTix
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private ServiceProcessInstaller processInstaller;
		private ServiceInstaller serviceInstaller;
		
		public ProjectInstaller()
		{
			InitializeComponent();
		}
		
		protected void InitializeComponent()
		{
			this.processInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
			// 
			// processInstaller
			// 
			this.processInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.processInstaller.Password = null;
			this.processInstaller.Username = null;
			// 
			// serviceInstaller
			// 
			this.serviceInstaller.ServiceName = TheService.TheServiceName;
			this.serviceInstaller.Description = TheService.TheServiceDesc;
			this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Manual;
			// 
			// Installers
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
			this.processInstaller,
			this.serviceInstaller});
		}
	}
}
