/*
 * Loads its XAML and binds DataContainer to the shared Topcon112T instance in Page_Loaded instead
 * of the constructor, so DataContainer is not assigned until the page has loaded. The whole setup
 * runs inside one try. An exception, such as the hosting window not being a DeviceWindow, stops it
 * and is written to the event log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for Info4Page.xaml
    /// </summary>
    public partial class Info4Page : Page
    {
        Topcon112T topcon;
        public Info4Page()
        {
            
        }

        #region Page Event Handlers
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                InitializeComponent();

                DeviceWindow parent = (DeviceWindow)Window.GetWindow(this);
                topcon = Topcon112T.Instance;
                DataContainer.DataContext = topcon;
            }
            catch (Exception err)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", err.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }


        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
