/*
 * Blue button control whose code only runs InitializeComponent, so its look, content and any
 * behaviour are defined entirely by its XAML markup.
 */
namespace Dravonix.View {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Controls.Primitives;
    using IXMETRA;
    using Dravonix.Model;

    // $BEGINIGNORE$
    public partial class BlueButton : UserControl {
        // $ENDIGNORE$
        public BlueButton() {
            this.InitializeComponent();
        }
    }
}
