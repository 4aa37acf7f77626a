/*
 * Code-behind for the GPSSymbol user control, whose constructor only builds the control from its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
    public partial class GPSSymbol : UserControl
    {
        public GPSSymbol()
        {
            InitializeComponent();
        }

    }
}
