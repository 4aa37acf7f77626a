/*
 * Heading configuration test panel whose code only loads its XAML-defined layout through
 * InitializeComponent.
 */
namespace Dravonix.View {
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    // $BEGINIGNORE$
    public partial class ConfigHEADINGViewTest : UserControl {
        // $ENDIGNORE$
        public ConfigHEADINGViewTest() {
            this.InitializeComponent();
        }
    }
}
