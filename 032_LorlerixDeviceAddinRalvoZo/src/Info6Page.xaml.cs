/*
 * Sets the VeltaVel singleton as the data context of its container when the page loads, logging
 * any setup exception as an error event instead of letting it escape. It starts no timer, so
 * unloading needs no cleanup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for Info6Page.xaml
    /// </summary>
    public partial class Info6Page : Page
    {
        //oem6 plugin
        private VeltaVel oem6;

        //Constructor
        public Info6Page()
        {
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // InitializeComponent runs inside the try block, so a failure to build the page is
                // logged too.
                InitializeComponent();

                DeviceWindow host = (DeviceWindow)Window.GetWindow(this);
                oem6 = VeltaVel.Instance;

                DataContainer.DataContext = oem6;

            }
            catch (Exception eae)
            {
                Lorlerix.API.Logging.EventReport e1 = new Lorlerix.API.Logging.EventReport("Caught Exception", 
                    EventType.Error, "System", eae.Message);
                EventLogger.TheEventLog.Add(e1);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {            
        }
    }
}
