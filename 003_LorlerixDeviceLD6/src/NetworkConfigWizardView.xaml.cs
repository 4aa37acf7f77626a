/*
 * Code-behind for the network configuration wizard view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
namespace Lorlerix.Device.LD6 {
  public partial class NetworkConfigWizardView : UserControl {
    public NetworkConfigWizardView() {
      InitializeComponent();
    }
  }
}
