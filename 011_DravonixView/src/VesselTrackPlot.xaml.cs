/*
 * Code-behind for a XAML-defined user control; nothing runs besides InitializeComponent.
 */
using System.Windows.Controls;


namespace Dravonix.View
{
    public partial class VesselTrackPlot : UserControl
    {
        public VesselTrackPlot()
        {
            InitializeComponent();
        }
    }
}
