/*
 * Shows module information. The constructor makes the control its own DataContext and hands the
 * add-in's correction device to the moduleInfo control. The load and unload handlers do nothing.
 */
using System.Windows;
using System.Windows.Controls;

using Lorlerix.API.CorrectionDevice;
using System.ComponentModel;

namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
	public partial class Status1ModuleInformation : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;		

		public Status1ModuleInformation()
		{
			InitializeComponent();
			
			DataContext = this;
			// The source given here is the correction device, not the UHF link held in padl.
			this.moduleInfo.ModuleInfo = AddInUI.Instance.CorrectionDevice;
		}

		// Initialisation
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		IUHFDataLink padl = AddInUI.Instance.UHFLink;
	}
}
