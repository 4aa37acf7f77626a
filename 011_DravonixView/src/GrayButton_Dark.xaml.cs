/*
 * Code-behind for a user control; InitializeComponent builds everything from its XAML.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class GrayButton_Dark : UserControl
    {
        public GrayButton_Dark()
        {
            InitializeComponent();
        }
    }
}
