/*
 * Grey button control whose code only loads its XAML-defined layout.
 */
namespace Dravonix.View {
    using System.Windows;
    using System.Windows.Controls;

    // $BEGINIGNORE$
    public partial class GreyButton : UserControl {
        // $ENDIGNORE$
        public GreyButton() {
            this.InitializeComponent();
        }
    }
}
