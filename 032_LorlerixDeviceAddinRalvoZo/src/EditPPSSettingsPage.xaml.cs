/*
 * Shows a two-column text wheel for editing the receiver's pulse-per-second interval and polarity,
 * preselected from the shared VeltaVel instance. On Enter the chosen enum values are written to
 * the PPS control and sent with Update. The Enter button stays disabled until the device reports
 * that the parameters changed. The one-shot change handler is detached either when that report
 * arrives or when the window unloads.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;


namespace Lorlerix.DeviceAddin.RalvoZo
{
	/// <summary>
	/// Interaction logic for EditPPSSettings.xaml
	/// </summary>
	public partial class EditPPSSettingsPage : StaticLD6LCDWindow
	{
		public Navigation nav;
        private VeltaVel oem6;
		public ObservableCollection<TextWheelItem> possibleChars = new ObservableCollection<TextWheelItem>();

		public EditPPSSettingsPage()
		{
			InitializeComponent();
            this.oem6 = VeltaVel.Instance;
            this.DataContainer.DataContext = oem6;
            ppsSettings.initialiseExtendedTextWheel(2);
            // Any interval other than Off preselects sec1, the only other entry.
            ppsSettings.loadList(populateList1(),((this.oem6.Control.PPS.Interval == PPSInterval.Off)?0:1),0,"Interval");
            ppsSettings.loadList(populateList2(), ((this.oem6.Control.PPS.Polarity == MarkerPolarity.LOW2HIGH) ? 0 : 1),1,"Polarity");
		}

        /// <summary>
        /// Each item carries its PPSInterval value, so Enter_Click can cast the wheel's current
        /// value straight back to the enum.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList1()
        {
            ObservableCollection<TextWheelItem> temp = new ObservableCollection<TextWheelItem>();
            temp.Add(new TextWheelItem(PPSInterval.Off.ToString(), PPSInterval.Off));
            temp.Add(new TextWheelItem(PPSInterval.sec1.ToString(), PPSInterval.sec1));
            ppsSettings.resetWidth(150,0);
            return temp;
        }

        public ObservableCollection<TextWheelItem> populateList2()
        {
            ObservableCollection<TextWheelItem> temp = new ObservableCollection<TextWheelItem>();
            temp.Add(new TextWheelItem("Low2High", MarkerPolarity.LOW2HIGH));
            temp.Add(new TextWheelItem("High2Low", MarkerPolarity.HIGH2LOW));
            ppsSettings.resetWidth(150,1);
            return temp;
        }


		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			// With a PageIndex of 3 and a title of PPS, the title becomes 3-E: PPS.
			this.title.Content = this.PageIndex + "-E: " + this.title.Content;
		}

		private void Cancel_Click( object sender, RoutedEventArgs e )
		{
            Window.GetWindow(this).Close();
		}

		private void Enter_Click( object sender, RoutedEventArgs e )
		{
			this.btnEnter.IsEnabled = false;
			// Subscribing before Update is called means a device reply that arrives during the
			// update is not missed.
			this.oem6.Control.PPS.ParametersChangedFromDevice += new DataUpdateHandler(PPSSettingsUpdated);

            this.oem6.Control.PPS.Interval = (PPSInterval)this.ppsSettings.GetCurrentValue(0).Value;
            this.oem6.Control.PPS.Polarity = (MarkerPolarity)this.ppsSettings.GetCurrentValue(1).Value; 
			this.oem6.Control.PPS.Update();

		}
        private void PPSSettingsUpdated()
        {
            this.btnEnter.IsEnabled = true;
            // Detaching here makes the handler run once per Enter press; a later press subscribes
            // again.
            this.oem6.Control.PPS.ParametersChangedFromDevice -= this.PPSSettingsUpdated;
        }

        private void StaticLD6LCDWindow_Unloaded( object sender, RoutedEventArgs e )
		{
			// This covers the case where the window closes before the device replies.
			this.oem6.Control.PPS.ParametersChangedFromDevice -= this.PPSSettingsUpdated;
		}
	}
}
