/*
 * Black button control whose code only loads its XAML-defined layout; its look and content come
 * from the markup.
 */
namespace Dravonix.View {
    using System.Windows;
    using System.Windows.Controls;

    // $BEGINIGNORE$
    public partial class BlackButton : UserControl {
        // $ENDIGNORE$

        public BlackButton() {
            this.InitializeComponent();
        }
    }
}
