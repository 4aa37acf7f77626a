/*
 * Start page of the device window. Its NMEA button opens the NMEA wizard as a modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage
    {
        public MainPage()
        {
            this.InitializeComponent();
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }


        private void NMEA_Click(object sender, RoutedEventArgs e)
        {
            NMEAWizardDialog DialogNMEA = new NMEAWizardDialog();

            // The start page is worked out from the current breadcrumb index: a CurrentIndex of 1
            // gives PageIndex "1.3".
            DialogNMEA.PageIndex = DeviceWindow.Navigator.CurrentIndex+"."+ 3.ToString(); // Set the starting page of the wizard.
            
            DialogNMEA.ShowDialog();
        }
    }
}
