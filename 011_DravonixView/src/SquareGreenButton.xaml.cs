/*
 * Code-behind for a square button control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for squareGreenButton.xaml
    /// </summary>
    public partial class squareGreenButton : UserControl
    {
        #region constructor
        public squareGreenButton()
        {
            InitializeComponent();
        }
        #endregion
    }
}
