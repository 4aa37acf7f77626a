/*
 * Sets up a WPF page by loading its XAML layout in the constructor and then calling AddPages.
 */
using System.Windows;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for HintsPage.xaml
    /// </summary>
    public partial class HintsPage : System.Windows.Controls.Page
    {
        public HintsPage()
        {
            this.InitializeComponent();
            AddPages();
        }

        private void AddPages()
        {
        }
    }
}
