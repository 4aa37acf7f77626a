using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.LD6
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    public partial class TitleBar : UserControl
    {
        /// <summary>
        /// Parameterless constructor so XAML can instantiate the control by tag.
        /// </summary>
        public TitleBar()
        {
            // Must run first so named XAML elements exist before use.
            InitializeComponent();
        }
    }
}
