/*
 * Builds the device configuration page: it links its page scroller to the shared navigator, then
 * registers the PPS, event marker, SBAS and NMEA sub-pages in that order, and adds a COM baud-rate
 * page only when the connected module's display name is exactly "AsteRx2eH".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
  /// <summary>
  /// Interaction logic for ConfigPage.xaml
  /// </summary>
  public partial class ConfigPage : Page
  {
    public ConfigPage()
    {
      InitializeComponent();
      this.scroller.NavBar = DeviceWindow.Navigator;
      this.AddPages();
    }

    private void AddPages()
    {
      scroller.AddPage("ConfigPages/ReadPPSSettings.xaml", "PPS Settings");
      scroller.AddPage("ConfigPages/ReadRxConfigurationPage.xaml", "Event Marker Config", "Event\nMarker");
      scroller.AddPage("ConfigPages/EditSBASConfigurationPage.xaml", "SBAS Config");
      scroller.AddPage("ConfigPages/ReadNMEASettingsPage.xaml", "NMEA Config");
      if (IsAsteRx2eH)
      {
        scroller.AddPage("ConfigPages/ReadCOM4BaudRatePage.xaml", "COM Baud");
      }
    }

    /// <summary>
    /// Reads the shared instance's current module each time, which here means once, while the
    /// constructor runs.
    /// </summary>
    private bool IsAsteRx2eH => SeptentrioAsteRx2.Instance.Module.DisplayName == "AsteRx2eH";
  }
}
