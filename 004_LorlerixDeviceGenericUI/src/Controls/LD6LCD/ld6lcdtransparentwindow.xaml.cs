/*
 * Code-behind for a WPF window whose only logic is the generated InitializeComponent call that
 * builds the controls declared in its XAML.
 */
namespace Lorlerix.Device.Generic.UI.Controls.LD6LCD
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for LD6LCDTransparentWindow.xaml
    /// </summary>
    public partial class LD6LCDTransparentWindow : Window
    {
        public LD6LCDTransparentWindow()
        {
            this.InitializeComponent();
        }
    }
}
