/*
 * Hosts the routing wizard in a dialog window: the constructor builds a RoutingWizardViewModel,
 * binds it as DataContext and listens for its RequestClose to end the dialog, while Result hands
 * the view model's COMSetup to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.LD6.ViewModel;
namespace Lorlerix.Device.LD6 {
  /// <summary>
  /// Interaction logic for RoutingWizardDialog.xaml
  /// </summary>
  public partial class RoutingWizardDialog : StaticLD6LCDWindow {
    RoutingWizardViewModel _routingWizardViewModel;
    public RoutingWizardDialog() {
      InitializeComponent();
      // The index prefix is the navigator's current index followed by ".10", so an index of 3
      // gives "3.10".
      _routingWizardViewModel = new RoutingWizardViewModel( Convert.ToString( DeviceWindow.Navigator.CurrentIndex ) + "." + "10" );
      _routingWizardViewModel.RequestClose += OnViewModelRequestClose;
      this.DataContext = _routingWizardViewModel;
    }
    public COMSetup Result { get { return _routingWizardViewModel.COMSetup; } }
    /// <summary>
    /// Sets DialogResult false when no COMSetup exists; otherwise sets DialogResult true.
    /// </summary>
    void OnViewModelRequestClose( object sender, EventArgs e ) {
      if ( Result == null ) {
        this.DialogResult = false;
      } else {
        this.DialogResult = true;
      }
    }
    public RoutingWizardViewModel RoutingWizardViewModel {
      get { return _routingWizardViewModel; }
    }
  }
}
