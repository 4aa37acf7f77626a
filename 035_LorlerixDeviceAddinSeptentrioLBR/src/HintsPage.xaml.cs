using System.Windows.Controls;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for HintsPage.xaml
    /// </summary>
    public partial class HintsPage : Page
    {
        public HintsPage()
        {
            InitializeComponent();
        }
    }
}
