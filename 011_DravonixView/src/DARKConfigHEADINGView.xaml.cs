/*
 * Sets up a panel for configuring a heading input. The constructor fills three combo boxes (IO
 * type, heading type, heading source) with labelled enum values through SelectionHolder, then
 * attaches one TextTracker to both offset text boxes. SetPorts passes the available ports on to
 * the embedded port parameter control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IXMETRA;
using Dravonix.Work;

namespace Dravonix.View
{
	public partial class DARKConfigHEADINGView : UserControl
	{
		public DARKConfigHEADINGView()
		{
			// Required to initialize variables
			InitializeComponent();
			InitTypes();
			InitHeadingTypes();
			InitHeadingSources();
			// This runs after InitTypes has filled the box, so index 0 is the first added item,
			// "Serial Port", and a type is selected at startup.
			comboBoxType.SelectedIndex = 0;
			textTracker = new TextTracker();
			textTracker.MSBeforeChange = 100.0;
			textTracker.AddBox(textBoxOffset);
			textTracker.AddBox(textBoxOffset1);
		}

		private void InitHeadingSources()
		{
			SelectionHolder.AddSelector<HeadingSourceLocation>(comboBoxHeadingSource, "External", HeadingSourceLocation.External);
			SelectionHolder.AddSelector<HeadingSourceLocation>(comboBoxHeadingSource, "Internal", HeadingSourceLocation.Internal);
		}
		
		private void InitHeadingTypes()
		{
			SelectionHolder.AddSelector<HeadingType>(comboBoxHeadingType, "HDT", HeadingType.HDT);
			SelectionHolder.AddSelector<HeadingType>(comboBoxHeadingType, "THS", HeadingType.THS);
		}

		private void InitTypes()
		{
			 SelectionHolder.AddSelector<IOSystemType>(comboBoxType, "Serial Port", IOSystemType.SerialPort);
			 SelectionHolder.AddSelector<IOSystemType>(comboBoxType, "TCP/IP", IOSystemType.ClientSocket);
		}
		public void SetPorts(IArray<IOSystemPortInfo> commPorts)
		{
			comPortParamControl.SetPorts(commPorts);
		}

		private TextTracker textTracker;
	}
}
