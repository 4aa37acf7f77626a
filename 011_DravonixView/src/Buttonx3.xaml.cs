using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for Buttonx3.xaml
    /// </summary>
    public partial class Buttonx3 : UserControl
    {
        /// <summary>
        /// Loads the three-button layout defined in the matching XAML.
        /// </summary>
        public Buttonx3()
        {
            InitializeComponent();
        }
    }
}
