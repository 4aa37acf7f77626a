/*
 * Code-behind for a button-like user control with no logic beyond loading its XAML content on
 * construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// Copy for DARK
    /// </summary>
    public partial class GreenButtonDark : UserControl
    {
        public GreenButtonDark()
        {
            this.InitializeComponent();
        }
    }
}
