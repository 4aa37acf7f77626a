/*
 * Code-behind for the TestOSKeyboard user control, whose constructor only calls
 * InitializeComponent, which builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dravonix.Model;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for TestOSKeyboard.xaml
    /// </summary>
    public partial class TestOSKeyboard : UserControl
    {
        public TestOSKeyboard()
        {
            InitializeComponent();
        }
    }
}
