/*
 * Code-behind for the routing wizard view; the constructor only loads the XAML layout and holds no
 * further logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.LD6
{
	/// <summary>
	/// Interaction logic for RoutingWizardView.xaml
	/// </summary>
	public partial class RoutingWizardView : UserControl
	{
		public RoutingWizardView()
		{
			this.InitializeComponent();
		}
	}
}
