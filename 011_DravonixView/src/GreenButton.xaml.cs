/*
 * Code-behind for a user control whose visuals are all declared in XAML.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class GreenButton : UserControl
    {
        public GreenButton()
        {
            InitializeComponent();
        }
    }
}
