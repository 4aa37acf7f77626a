using System.Windows.Controls;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for NMEAWizardView.xaml
    /// </summary>
    public partial class NMEAWizardView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NMEAWizardView()
        {
            // The named labels exist only after this call builds the XAML.
            this.InitializeComponent();
        }
    }
}
