/*
 * Lets the user edit the receiver's PPS interval and polarity on a two-column text wheel. The
 * constructor binds the page to the shared SeptentrioAsteRx2 instance and starts each column at
 * the entry for the current PPS value. Enter writes the chosen values back to the PPS settings,
 * calls Update and disables the button. When the device reports changed parameters,
 * PPSSettingsUpdated re-enables the button and detaches itself. Unloading the page also detaches
 * that handler.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for EditPPSSettings.xaml
    /// </summary>
    ///
    public partial class EditPPSSettingsPage : StaticLD6LCDWindow
    {
        #region variables

        public Navigation nav;
        private SeptentrioAsteRx2 asterx;
        #endregion

        #region Construction & destruction
        public EditPPSSettingsPage()
        {            
            InitializeComponent();
            this.asterx = SeptentrioAsteRx2.Instance;
            this.DataContainer.DataContext = this.asterx;
            // Both columns must exist before the two loadList calls below address columns 0 and 1.
            this.ppsSettings.initialiseExtendedTextWheel(2);
            // The wheel has two columns: column 0 is the interval, column 1 the polarity. The
            // start index maps any interval other than Off to the second entry, and any polarity
            // other than Low2High to the second entry.
            this.ppsSettings.loadList(populateList1(), this.asterx.Control.PPS.Interval == PPSInterval.Off ? 0 : 1, 0, "Interval");
            this.ppsSettings.loadList(populateList2(), this.asterx.Control.PPS.Polarity == MarkerPolarity.Low2High ? 0 : 1, 1, "Polarity");
        }

        #endregion

        #region lists

        public ObservableCollection<TextWheelItem> possibleChars = new ObservableCollection<TextWheelItem>();

        /// <summary>
        /// Entry order must match the index chosen in the constructor: Off at 0, sec1 at 1.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList1()
        {
            ObservableCollection<TextWheelItem> chars = new ObservableCollection<TextWheelItem>();
            chars.Add(new TextWheelItem(PPSInterval.Off.ToString(), PPSInterval.Off));
            chars.Add(new TextWheelItem(PPSInterval.sec1.ToString(), PPSInterval.sec1));
            // Sets the width of column 0 to 150; populateList2 does the same for column 1.
            ppsSettings.resetWidth(150, 0);
            return chars;
        }
      
        /// <summary>
        /// Entry order must match the constructor's start index: Low2High at 0, High2Low at 1.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList2()
        {
            ObservableCollection<TextWheelItem> chars = new ObservableCollection<TextWheelItem>();
            chars.Add(new TextWheelItem("Low2High", MarkerPolarity.Low2High));
            chars.Add(new TextWheelItem("High2Low", MarkerPolarity.High2Low));
            ppsSettings.resetWidth(150, 1);
            return chars;
        }

        #endregion

        #region event handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefixes the title with the page index, e.g. PageIndex 3 and title "PPS" give "3-E:
            // PPS".
            title.Content = PageIndex + "-E: " + title.Content;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {               
            // Stays disabled until the device answers, so a second press cannot start another
            // update while one is pending.
            btnEnter.IsEnabled = false;
            // Subscribed before any value is written or Update is called, so a quick device reply
            // still reaches the handler.
            asterx.Control.PPS.ParametersChangedFromDevice += new DataUpdateHandler(PPSSettingsUpdated);
            // The cast only works because populateList1 and populateList2 store the enum values
            // themselves as item values.
            asterx.Control.PPS.Interval = (PPSInterval)ppsSettings.GetCurrentValue(0).Value;            
            asterx.Control.PPS.Polarity = (MarkerPolarity)ppsSettings.GetCurrentValue(1).Value;
            asterx.Control.PPS.Update();
        }

        private void PPSSettingsUpdated()
        {
            btnEnter.IsEnabled = true;
            // A fresh delegate still removes the earlier subscription, because delegates with the
            // same target and method compare equal.
            asterx.Control.PPS.ParametersChangedFromDevice -= new DataUpdateHandler(PPSSettingsUpdated);
        }
       
        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Covers leaving the page while an update is pending; removing a handler that is not
            // attached does nothing.
            asterx.Control.PPS.ParametersChangedFromDevice -= new DataUpdateHandler(PPSSettingsUpdated);
        }

        #endregion
    }
}
