/*
 * Code-behind for the hints page. Its constructor loads the XAML-defined layout and then runs the
 * AddPages step.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.HemisphereSBX4
{
  /// <summary>
  /// Interaction logic for HintsPage.xaml
  /// </summary>
  public partial class HintsPage : Page
  {
    public HintsPage()
    {
      InitializeComponent();
      AddPages();
    }

    private void AddPages()
    {
    }
  }
}
