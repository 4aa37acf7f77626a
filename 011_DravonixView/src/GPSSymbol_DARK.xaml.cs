/*
 * Code-behind for a user control whose content lives entirely in XAML.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class GPSSymbol_DARK : UserControl
    {
        public GPSSymbol_DARK()
        {
            InitializeComponent();
        }
    }
}
