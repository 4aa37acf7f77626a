/*
 * Builds the hints page from its markup, then runs AddPages once the components exist.
 */
using System.Windows.Controls;

namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Interaction logic for HintsPage.xaml
    /// </summary>
    public partial class HintsPage : Page
    {
        public HintsPage()
        {
            InitializeComponent();
            AddPages();
        }
        private void AddPages()
        {
        }
    }
}
