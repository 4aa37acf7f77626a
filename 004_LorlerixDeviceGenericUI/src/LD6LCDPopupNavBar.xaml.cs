/*
 * Navigation bar for popups; its close button closes whichever window hosts it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for LD6LCDPopupNavBar.xaml
    /// </summary>
    public partial class LD6LCDPopupNavBar : UserControl
    {
        public LD6LCDPopupNavBar()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow finds the hosting Window from the element tree.
            Window.GetWindow(this).Close();
        }
    }
}
