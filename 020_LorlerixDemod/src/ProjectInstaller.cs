using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Lorlerix.Demod
{
	// The ProjectInstaller class inherits from Installer. This class
	// uses the RunInstaller attribute to specify that the system
	// should run it when the project assembly is installed.
	[System.ComponentModel.RunInstallerAttribute(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private System.ServiceProcess.ServiceProcessInstaller processInstaller;
		private System.ServiceProcess.ServiceInstaller serviceInstaller;

		public ProjectInstaller()
			: base()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Runs as LocalSystem, so no username or password is set. Manual start means the service
		/// does not start at boot.
		/// </summary>
		protected  void InitializeComponent()
		{
			this.processInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();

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

			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                    this.processInstaller,
                    this.serviceInstaller});
		}

		
	}
}
