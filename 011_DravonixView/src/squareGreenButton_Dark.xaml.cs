/*
 * Code-behind for a square button user control; all behavior comes from its XAML, loaded in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// Copy for DARK
    /// </summary>
    public partial class squareGreenButton_Dark : UserControl
    {
        public squareGreenButton_Dark()
        {
            this.InitializeComponent();
        }
    }
}
