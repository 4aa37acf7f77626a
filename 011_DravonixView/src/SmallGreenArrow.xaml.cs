/*
 * Code-behind for a XAML-defined user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class SmallGreenArrow : UserControl
    {
        public SmallGreenArrow()
        {
            InitializeComponent();
        }
    }
}
