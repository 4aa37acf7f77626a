/*
 * User control that, once its markup is loaded, registers both host text boxes with a text tracker
 * set to 100 and passes the type combo box with the ReceiverType type to SetSelections.
 */
using System.Windows;
using System.Windows.Controls;
using Dravonix.Model;
using Dravonix.Work;

namespace Dravonix.View
{
	public partial class NetworkIMU : System.Windows.Controls.UserControl
	{
		private IXMETRA.TextTracker  textTracker;

    public NetworkIMU()
    {
      // This must run first because it creates the named boxes and combo box that the lines below
      // use.
      InitializeComponent();
			textTracker = new IXMETRA.TextTracker();
			textTracker.MSBeforeChange = 100;
			textTracker.AddBox(textBoxHost);
			textTracker.AddBox(textBoxHostLBand);
			InitReceiverType();
		}

		private void InitReceiverType()
		{ IXMETRA.SelectionHolder.SetSelections(comboBoxType, typeof(Dravonix.Work.ReceiverType)); }
	}
}
