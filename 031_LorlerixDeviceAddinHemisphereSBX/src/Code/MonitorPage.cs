/*
 * Runs a channel monitor while the page is shown. On load it takes the add-in's Hemisphere config
 * from the hosting DeviceWindow and starts monitoring the active channel, and on unload it stops
 * the monitors.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.HemisphereSBX4.Code
{
    public class MonitorPage : Page
    {
        protected ICorrectionDeviceConfig hemiSBX;

        public MonitorPage()
        {
            this.Loaded += ChannelPage_Loaded;
            this.Unloaded += ChannelPage_Unloaded;
        }
        
        void ChannelPage_Loaded(object sender, RoutedEventArgs e)
        {
            hemiSBX = DeviceWindow.Find(this).AddIn.Hemisphere;
            hemiSBX.StartChannelMonitor(hemiSBX.ActiveChannel);
        }

        void ChannelPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Uses the object stored by the Loaded handler, so Loaded must have run first.
            hemiSBX.StopChannelMonitors();
        }
    }
}
