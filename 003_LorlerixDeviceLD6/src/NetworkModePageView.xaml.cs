/*
 * Caches the page's view model from DataContext on load and refreshes its details on each mode
 * selection change.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
namespace Lorlerix.Device.LD6 {
  public partial class NetworkModePageView : UserControl {
    NetworkModePageViewModel model;
    public NetworkModePageView() {
      InitializeComponent();
    }
    void UserControl_Loaded( object sender, RoutedEventArgs e ) {
      // No refresh happens here; details first update after a mode selection change.
      model = DataContext as NetworkModePageViewModel;
    }
    void mode_SelectionChanged( object sender, SelectionChangedEventArgs e ) {
      model.RefreshDetails();
    }
  }
}
