/*
 * Base page that keeps channel monitors on the correction device running while a page that needs
 * them is loaded. Loading starts the page's channel, plus channel 1 when both channels were asked
 * for, and adds one to a count shared by every instance. Unloading takes the count back down,
 * stops all monitors and restarts each channel whose count is still above zero.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using System.Windows;

namespace Lorlerix.DeviceAddin.SolviTix.Code
{
    /// <summary>
    /// This class provides a convenient base for device pages that wish to poll the norvevo for channel
    /// status updates.
    /// </summary>
    public class MonitorPage : Page
    {
        int channelIndex = 0;
        bool channel2 = false;

        /// <summary>
        /// Maps each channel index to the number of loaded pages using it; entries drop to zero but
        /// are never removed.
        /// </summary>
        static readonly Dictionary<int, int> activeChannels = new Dictionary<int, int>();

        /// <summary>
        /// Read at construction; AddInUI.Instance throws InvalidOperationException if no add-in has
        /// been created yet.
        /// </summary>
        protected ICorrectionDevice norvevo = AddInUI.Instance.Norvevo;

        public MonitorPage()
        {
            this.Loaded += ChannelPage_Loaded;
            this.Unloaded += ChannelPage_Unloaded;
        }
        public MonitorPage(int channelIndex)
            : this()
        {
            this.channelIndex = channelIndex;

        }

        /// <summary>
        /// True means channel 0 plus channel 1; false means channel 0 only.
        /// </summary>
        public MonitorPage(bool bothChannels)
            : this(0)
        {
            channel2 = bothChannels;
        }


        void ChannelPage_Loaded(object sender, RoutedEventArgs e)
        {
            norvevo.StartChannelMonitor(channelIndex);
            Track(channelIndex, 1);
            if (channel2)
            {
                norvevo.StartChannelMonitor(1);
                Track(1, 1);
            }
        }

        private static void Track(int channel, int delta)
        {
            int count;
            // A missing key leaves count at 0, so the first load adds an entry of 1; two pages on
            // channel 0 give 2, and unloading one leaves 1, so channel 0 is restarted.
            activeChannels.TryGetValue(channel, out count);
            activeChannels[channel] = count + delta;
        }

        void ChannelPage_Unloaded(object sender, RoutedEventArgs e)
        {
            Track(channelIndex, -1);
            if (channel2)
            {
                Track(1, -1);
            }
            // Stops every channel monitor, then restarts those still needed by other loaded
            // pages.
            norvevo.StopChannelMonitors();
            foreach (var pair in activeChannels)
            {
                if (pair.Value > 0)
                {
                    norvevo.StartChannelMonitor(pair.Key);
                }
            }
        }
    }
}
