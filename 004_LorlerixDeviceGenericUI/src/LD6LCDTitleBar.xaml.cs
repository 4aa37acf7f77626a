namespace Lorlerix.Device.Generic.UI
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LD6LCDTitleBar.xaml
    /// </summary>
    public partial class LD6LCDTitleBar : UserControl
    {
        /// <summary>
        /// Displays only the Time text block declared in its XAML.
        /// </summary>
        public LD6LCDTitleBar()
        {
            this.InitializeComponent();
        }
    }
}
