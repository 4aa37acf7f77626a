/*
 * Code-behind for a user control; its content comes solely from the XAML markup.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class SatelliteDARK : UserControl
    {
        public SatelliteDARK()
        {
            InitializeComponent();
        }
    }
}
