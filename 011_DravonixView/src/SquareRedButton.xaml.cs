/*
 * Code-behind for a user control built entirely from its XAML by InitializeComponent.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class squareRedButton : UserControl
    {
        public squareRedButton()
        {
            InitializeComponent();
        }
    }
}
