/*
 * Lets the user pick three thermal setpoints on a text wheel and sends them to the shared TTP
 * instance. The constructor fills three wheel columns with the integers -15 to 70, each placed at
 * the setpoint currently held in TheThermalInfo, and starts a half-second UI timer. Enter only
 * raises a flag. The timer tick then sends the values and keeps resending until TheThermalInfo
 * reports all three, and at that point Enter is enabled again. Unloading removes the timer
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IXMETRA;
using Lorlerix.Device;
using Lorlerix.API;
using Lorlerix.Device.Generic;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;
using Lorlerix.API.Logging;
namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Interaction logic for EditTempPage.xaml
    /// </summary>
    public partial class EditTempPage : StaticLD6LCDWindow
    {
        Lorlerix.Device.TTP.TTP ttp;
        private TextBox txt_setpoint1;
        private TextBox txt_setpoint2;
        private TextBox txt_setpoint3;

        /// <summary>
        /// Set by Enter and cleared by the tick once all three setpoints read back as sent. While
        /// it is true, every tick sends the values again.
        /// </summary>
        private bool SendNewSettings;
        public EditTempPage()
        {
            InitializeComponent();
            ttp = Lorlerix.Device.TTP.TTP.Instance;

            txt_setpoint1 = new TextBox();
            txt_setpoint1.Name = "txt_setpoint1";
            txt_setpoint2 = new TextBox();
            txt_setpoint2.Name = "txt_setpoint2";
            txt_setpoint3 = new TextBox();
            txt_setpoint3.Name = "txt_setpoint3";

            // Creates three columns, one per setpoint. SetSelectedItem loads column indices 0, 1
            // and 2, so it has to run after this call.
            choices.initialiseExtendedTextWheel(3);
            SetSelectedItem();
            SendNewSettings = false;

            // Runs every half second, but the handler does nothing until Enter sets
            // SendNewSettings.
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.5), new EventHandler(OnTempTick));

            DataContainer.DataContext = ttp;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the three wheel values, sends them through SetThermal, then compares each one with
        /// TheThermalInfo. Enter is re-enabled and the flag cleared only when all three match;
        /// otherwise the same values go out again on the next tick. An exception is logged and
        /// leaves the flag set, so the send is retried.
        /// </summary>
        protected void OnTempTick()
        {
            if (SendNewSettings)
            {
                try
                {
                    int newSetpoint1 = (int)choices.GetCurrentValue(0).Value;
                    int newSetpoint2 = (int)choices.GetCurrentValue(1).Value;
                    int newSetpoint3 = (int)choices.GetCurrentValue(2).Value;

                    ttp.SetThermal(newSetpoint1, newSetpoint2, newSetpoint3);

                    bool updated1 = (newSetpoint1 == Lorlerix.Device.TTP.TTP.TheThermalInfo.FromSetpointNumber(1).Value);
                    bool updated2 = (newSetpoint2 == Lorlerix.Device.TTP.TTP.TheThermalInfo.FromSetpointNumber(2).Value);
                    bool updated3 = (newSetpoint3 == Lorlerix.Device.TTP.TTP.TheThermalInfo.FromSetpointNumber(3).Value);

                    if (updated1 && updated2 && updated3)
                    {
                        btnEnter.IsEnabled = true;
                        SendNewSettings = false;
                    }
                }
                catch (Exception ex)
                {
                    EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                    EventLogger.TheEventLog.Add(eventReport);
                }
            }
        }

        /// <summary>
        /// Has the EventHandler signature the UI timer needs and forwards to the parameterless
        /// overload.
        /// </summary>
        public void OnTempTick(object sender, EventArgs args)
        {
            OnTempTick();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Disables Enter so a second press can't start another send while one is pending. The
        /// timer tick does the actual send.
        /// </summary>
        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            btnEnter.IsEnabled = false;
            SendNewSettings = true;
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the tick handler so the timer stops calling into this window.
            IXMETRA.Timer.UI.Remove(new EventHandler(OnTempTick));
        }


        /// <summary>
        /// Builds 86 items with values -15 through 70 in order, so a value v sits at index v + 15;
        /// for example, 25 is at index 40. Returns null only if building the list throws.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList()
        {
            try
            {
                ObservableCollection<TextWheelItem> list = new ObservableCollection<TextWheelItem>();

                for (int i = -15; i <= 70; i++)
                {
                    list.Add(new TextWheelItem(i.ToString(), i));
                }

                return list;
            }
            catch (Exception ex)
            {
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }

            return null;
         }


        /// <summary>
        /// For each setpoint, finds the position of its current value in the list and loads that
        /// position into the matching wheel column. If GetIndex gives -1, the position stays 0,
        /// which is the -15 item. If no item matches, the loop runs to the end and the position
        /// equals the list length, 86.
        /// </summary>
        public void SetSelectedItem()
        {
            int setpoint;
            int valueOfsetpoint;
            ObservableCollection<TextWheelItem> list = new ObservableCollection<TextWheelItem>();
            list = populateList();

            int count = 0;

            setpoint = Lorlerix.Device.TTP.TTP.TheThermalInfo.GetIndex("Setpoint1");
            if (setpoint > -1)
            {
                valueOfsetpoint = Lorlerix.Device.TTP.TTP.TheThermalInfo[setpoint].Value;

                foreach (TextWheelItem item in list)
                {
                    if ((int)item.Value == valueOfsetpoint)
                    {
                        break;
                    }

                    count++;
                }
            }
            // The same list instance is passed to all three columns.
            choices.loadList(list, count, 0, "Set1");

            setpoint = Lorlerix.Device.TTP.TTP.TheThermalInfo.GetIndex("Setpoint2");
            // Reset so that each setpoint's search starts at the front of the list.
            count = 0;
            if (setpoint > -1)
            {
                valueOfsetpoint = Lorlerix.Device.TTP.TTP.TheThermalInfo[setpoint].Value;

                foreach (TextWheelItem item in list)
                {
                    if ((int)item.Value == valueOfsetpoint)
                    {
                        break;
                    }
                    count++;
                }
            }
            choices.loadList(list, count, 1, "Set2");

            setpoint = Lorlerix.Device.TTP.TTP.TheThermalInfo.GetIndex("Setpoint3");
            count = 0;
            if (setpoint > -1)
            {
                valueOfsetpoint = Lorlerix.Device.TTP.TTP.TheThermalInfo[setpoint].Value;

                foreach (TextWheelItem item in list)
                {
                    if ((int)item.Value == valueOfsetpoint)
                    {
                        break;
                    }
                    count++;
                }
            }
            choices.loadList(list, count, 2, "Set3");
        }

    }
}
