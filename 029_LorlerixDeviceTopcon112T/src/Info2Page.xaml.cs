/*
 * Binds the page's DataContainer to the shared Topcon112T instance when the page loads, and opens
 * the SNR view from its Edit button. All load-time setup, including InitializeComponent, runs
 * inside a try, so a failure is logged instead of thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for Info2Page.xaml
    /// </summary>
    public partial class Info2Page : Page
    {
        Topcon112T topcon;
        
        public Info2Page()
        {
            
        }

        #region Page Event Handlers
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                InitializeComponent();

                // The cast throws if the hosting window is not a DeviceWindow; the catch then logs
                // it and the binding below is never set.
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
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow parent = (DeviceWindow)Window.GetWindow(this);
            // The new view fills its satellite wheel from the same Topcon112T instance in its own
            // constructor.
            ViewSNRPage view = new ViewSNRPage();
            view.Show();
            
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }
        #endregion
    }
}
