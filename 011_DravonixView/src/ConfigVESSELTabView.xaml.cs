/*
 * Code-behind for the ConfigVESSELTabView control: the constructor builds the XAML tree, registers
 * four text boxes with one TextTracker, and then fills refPointBox with two VesselRefPoint choices
 * through SelectionHolder.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using IXMETRA;

using Dravonix.Work;
using Dravonix.Model;

namespace Dravonix.View
{  
  /// <summary>
  /// Interaction logic for ConfigVESSELTabView.xaml
  /// </summary>
  public partial class ConfigVESSELTabView : UserControl
  {
    TextTracker textTracker;

    public ConfigVESSELTabView()
    {
       InitializeComponent();

       // This must come after InitializeComponent, because that call is what assigns the text box
       // fields passed to AddBox.
       textTracker = new TextTracker();
       textTracker.MSBeforeChange = 100.0;
       textTracker.AddBox(textBoxFWD);
       textTracker.AddBox(textBoxSTB);
       textTracker.AddBox(textBoxWidth);
       textTracker.AddBox(textBoxLength);

       AddComboBoxItems();
    }

    private void AddComboBoxItems()
    {
      SelectionHolder.AddSelector<VesselRefPoint>(
          refPointBox, "Antenna", VesselRefPoint.Antenna);
      SelectionHolder.AddSelector<VesselRefPoint>(
          refPointBox, "Centre", VesselRefPoint.Centre);
    }
  }
}
