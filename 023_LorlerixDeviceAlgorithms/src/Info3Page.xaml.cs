/*
 * Shows the Info3 page's values by binding DataContainer to the shared Algorithms instance when
 * the page loads. Any exception during setup is logged as an error event and is not thrown
 * further.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for Info3Page.xaml
    /// </summary>
    public partial class Info3Page : Page
    {
        Algorithms algorithms;

        public Info3Page()
        {

        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The visual tree is built in Loaded, not in the constructor, so DataContainer
                // only exists after this line. Failures here are logged by the catch below.
                InitializeComponent();

                // The cast throws if the page is hosted in a window that is not a DeviceWindow,
                // and the catch then logs that exception.
                DeviceWindow parentWindow = (DeviceWindow)Window.GetWindow(this);

                this.algorithms = Algorithms.Instance;
                this.DataContainer.DataContext = this.algorithms;
            }
            catch(Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
                EventLogger.TheEventLog.Add(report);
            }
        }


        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
