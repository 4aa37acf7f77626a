using System;
using System.Collections.ObjectModel;
using System.Windows;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Chooses the beam the LBR1 receives: the demodulator's channels by name, the active one
    /// preselected; Enter makes the chosen one active.
    /// </summary>
    public partial class EditBeamPage : StaticLD6LCDWindow
    {
        private IDemodulatorConfig lbr1 = SeptentrioLBR1.Instance.Controller;

        /// <summary>
        /// Index of the beam last sent; Enter stays disabled until the demodulator reports it active.
        /// </summary>
        private int newIndex = -1;

        public EditBeamPage()
        {
            InitializeComponent();
        }

        public ObservableCollection<TextWheelItem> populateList()
        {
            ObservableCollection<TextWheelItem> beams = new ObservableCollection<TextWheelItem>();
            for (int index = 0; index < lbr1.ChannelCount; index++)
            {
                IChannel channel = lbr1.GetChannel(index);
                string name = channel.ChannelExtras["channelname"];
                beams.Add(new TextWheelItem(string.IsNullOrEmpty(name) ? channel.ChannelID : name, index));
            }
            return beams;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                title.Content = PageIndex + "-E: " + title.Content;
                lbr1.ActiveChannelChanged += lbr1_ActiveChannelChanged;
                beamsWheel.loadList(populateList(), Math.Max(lbr1.ActiveChannelIndex, 0));
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        private void lbr1_ActiveChannelChanged()
        {
            if (lbr1.ActiveChannelIndex == newIndex)
            {
                btnEnter.IsEnabled = true;
            }
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            TextWheelItem item = beamsWheel.SelectedItem;
            if (item != null && (int)item.Value != lbr1.ActiveChannelIndex)
            {
                btnEnter.IsEnabled = false;
                newIndex = (int)item.Value;
                lbr1.ActiveChannelIndex = newIndex;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            lbr1.ActiveChannelChanged -= lbr1_ActiveChannelChanged;
        }
    }
}
