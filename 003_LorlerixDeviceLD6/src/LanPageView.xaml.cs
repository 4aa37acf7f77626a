/*
 * Code-behind that asks the LAN page view model to refresh its details once on load and again on
 * each network selection change.
 */
using System.Windows;
using System.Windows.Controls;
namespace Lorlerix.Device.LD6 {
  public partial class LanPageView : UserControl {
    LanPageViewModel model;
    public LanPageView() {
      InitializeComponent();
    }
    void UserControl_Loaded( object sender, RoutedEventArgs e ) {
      model = DataContext as LanPageViewModel;
      model.RefreshDetails();
    }
    void networks_SelectionChanged( object sender, SelectionChangedEventArgs e ) {
      model.RefreshDetails();
    }
  }
}
