/*
 * Code-behind for an NMEA input user control; the constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// For DARK version
    /// </summary>
    public partial class NMEAInputView_DARK : UserControl
    {
        public NMEAInputView_DARK()
        {
            this.InitializeComponent();
        }
    }
}
