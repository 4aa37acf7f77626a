/*
 * Code-behind for a user control whose content comes solely from its XAML markup.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class StatusBarView_DARK : UserControl
    {
        public StatusBarView_DARK()
        {
            InitializeComponent();
        }
    }
}
