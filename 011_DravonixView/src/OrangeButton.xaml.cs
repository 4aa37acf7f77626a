/*
 * Code-behind for a XAML-defined user control with no logic beyond loading it.
 */
using System.Windows.Controls;


namespace Dravonix.View
{
    public partial class OrangeButton : UserControl
    {
        public OrangeButton()
        {
            InitializeComponent();
        }
    }
}
