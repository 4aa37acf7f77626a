/*
 * Binds the page's data area to the Algorithms singleton. For one receiver module display name, it
 * also binds the heading panel to the receiver singleton. All setup, including
 * InitializeComponent, runs in Page_Loaded inside a try block, so a failure is written to the
 * event log instead of reaching the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.Generic.UI;
using Lorlerix.DeviceAddin.SeptentrioAsteRx;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for Info2Page.xaml
    /// </summary>
    public partial class Info2Page : Page
    {
        private Algorithms algorithms;
        private SeptentrioAsteRx2 asterx;

        public Info2Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeComponent();
                // The cast throws when the hosting window is not a DeviceWindow, and the catch
                // below logs that.
                DeviceWindow dw = (DeviceWindow)(Window.GetWindow(this));

                algorithms = Algorithms.Instance;
                asterx = SeptentrioAsteRx2.Instance;

                // Any display name other than "AsteRx2eH" hides the heading panel; Hidden still
                // reserves its layout space.
                if (asterx.Module.DisplayName != "AsteRx2eH")
                {
                    headingPanel.Visibility = Visibility.Hidden;
                }
                else
                    headingPanel.DataContext = asterx;
               
                // Bindings inside DataContainer read the shared Algorithms object directly, so
                // they follow its property changes.
                DataContainer.DataContext = algorithms;
             
            }
            catch (Exception ex)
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
