namespace Dravonix.View {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Ink;

    public partial class NumericsView : UserControl {

        public NumericsView() {
            // Named elements such as errorGraph1 stay null until InitializeComponent returns.
            this.InitializeComponent();
        }
    }
}
