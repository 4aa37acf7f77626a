/*
 * User control whose constructor loads its XAML, registers both host text boxes with one
 * TextTracker and fills the type combo box from ReceiverType.
 */
using System.Windows;
using System.Windows.Controls;

using IXMETRA;

using Dravonix.Work;
using Dravonix.Model;

namespace Dravonix.View {
 public partial class NetworkIMUDark : UserControl {
  TextTracker textTracker;
  //==============================================
  //==============================================
  public NetworkIMUDark() {
   // Must run first, because it creates textBoxHost, textBoxHostLBand and comboBoxType, which the
   // following lines use.
   InitializeComponent();
   textTracker = new IXMETRA.TextTracker();
   textTracker.MSBeforeChange = 100.0;
   textTracker.AddBox(textBoxHost);
   textTracker.AddBox(textBoxHostLBand);
   InitReceiverType();
  }
  //==============================================
  // Private
  //==============================================
  void InitReceiverType() {
   // Passes the ReceiverType type object itself rather than a list of values.
   SelectionHolder.SetSelections(comboBoxType, typeof(ReceiverType));
  }
 }
}
