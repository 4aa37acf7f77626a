/*
 * Code-behind whose constructor only loads the control's layout from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{
    public partial class NMEAInputView : UserControl
    {
        public NMEAInputView()
        {
            InitializeComponent();
        }
    }
}
