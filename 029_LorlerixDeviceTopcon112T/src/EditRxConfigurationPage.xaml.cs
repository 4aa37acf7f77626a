/*
 * Edits the receiver's event-marker polarity and pulse-per-second setting with a two-column text
 * wheel, both bound to the shared Topcon112T instance. The constructor fills column 0 with
 * polarity choices, or a single "-" when events are disabled, and column 1 with off/on. It
 * preselects each column from the device's current values. Enter sends the chosen values and
 * starts a 2-second UI timer. Each tick resends the values until the device reports matching ones,
 * then removes itself. Unloading the page also removes the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for EditRxConfigurationPage.xaml
    /// </summary>
    public partial class EditRxConfigurationPage : StaticLD6LCDWindow
    {
        public Lorlerix.LD6.Infrastructure.Navigation nav;
        public ObservableCollection<TextWheelItem> possibleChars = new ObservableCollection<TextWheelItem>();
        Topcon112T topcon;

        public EditRxConfigurationPage()
        {
            this.InitializeComponent();
            topcon = Topcon112T.Instance;
            DataContainer.DataContext = topcon;
            rxconfig.initialiseExtendedTextWheel(2);

            if (topcon.EventEnableState)
            {
                // Selects index 0 when the marker is null or equals "high2low" ignoring case,
                // otherwise index 1; for example, "LOW2HIGH" selects 1.
                rxconfig.loadList(populateList1(), (topcon.EventMarker == null || String.Compare(topcon.EventMarker, "high2low", true) == 0) ? 0 : 1, 0, "Event");
            }
            else
            {
                // With events disabled, the column holds only "-", so index 0 is the sole choice.
                rxconfig.loadList(populateList1(), 0, 0, "Event");
            }
            // Null or "off" in any case selects 0; any other value, such as "ON", selects 1.
            rxconfig.loadList(populateList2(), (topcon.PulsePerSecond == null || String.Compare(topcon.PulsePerSecond, "off", true) == 0) ? 0 : 1, 1, "PPS");
        }

        // Event Mark Polarity
        public ObservableCollection<TextWheelItem> populateList1()
        {
            try
            {
                ObservableCollection<TextWheelItem> leds = new ObservableCollection<TextWheelItem>();

                if (topcon.EventEnableState)
                {
                    leds.Add(new TextWheelItem("high2low"));
                    leds.Add(new TextWheelItem("low2high"));
                    // Column 0's width is reset only when it holds the two polarity names.
                    rxconfig.resetWidth(150, 0);
                }
                else
                {
                    leds.Add(new TextWheelItem("-"));
                }
                return leds;
            }
            catch (System.Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
            // Null is returned only after an exception has been caught and logged.
            return null;
        }

        // Pulse Per Second
        public ObservableCollection<TextWheelItem> populateList2()
        {
            try
            {

                ObservableCollection<TextWheelItem> leds = new ObservableCollection<TextWheelItem>();
                leds.Add(new TextWheelItem("off"));
                leds.Add(new TextWheelItem("on"));
                return leds;
            }
            catch (System.Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
            return null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // PageIndex must already be set by the opener; for example, an index of 2 turns the
            // title into "2-E: " followed by the original title.
            this.title.Content = PageIndex + "-E: " + this.title.Content;
        }

        protected void OnConfTick()
        {
            try
            {
                string eventMarker = this.rxconfig.GetCurrentValue(0).Name.ToString();
                string pulsePerSecond = this.rxconfig.GetCurrentValue(1).Name.ToString();
                if (topcon.EventEnableState)
                {
                    // The wheel text is parsed case-insensitively as a Polarity name; text that is
                    // not a Polarity name throws, and the catch below logs it while the timer
                    // keeps running.
                    topcon.SetEventMarker((Polarity)Enum.Parse(typeof(Polarity), eventMarker, true));
                }
                else
                {
                    eventMarker = topcon.EventMarker;
                }
                topcon.SetPulsePerSecond(pulsePerSecond);
                // The timer stops only when the device's PPS matches the selection and, if events
                // are enabled, its marker matches too; otherwise the next tick resends both
                // values.
                if (((!topcon.EventEnableState || String.Compare(topcon.EventMarker, eventMarker, true) == 0) && String.Compare(topcon.PulsePerSecond, pulsePerSecond, true) == 0))
                {
                    IXMETRA.Timer.UI.Remove(OnConfTick);
                }
            }
            catch (System.Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }
        /// <summary>
        /// This overload has the signature the UI timer calls and forwards to the parameterless
        /// tick.
        /// </summary>
        public void OnConfTick(object sender, EventArgs args)
        {
            OnConfTick();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window msg = Window.GetWindow(this);
            msg.Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            if (topcon.EventEnableState)
            {
                topcon.SetEventMarker((Polarity)Enum.Parse(typeof(Polarity), this.rxconfig.GetCurrentValue(0).Name.ToString(), true));
            }
            topcon.SetPulsePerSecond(this.rxconfig.GetCurrentValue(1).Name.ToString());
            // The values are sent once immediately; the timer then keeps confirming them until
            // OnConfTick sees a match or the page unloads.
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnConfTick);
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the retry timer so it cannot keep resending after the page is gone.
            IXMETRA.Timer.UI.Remove(OnConfTick);
        }
    }

}
