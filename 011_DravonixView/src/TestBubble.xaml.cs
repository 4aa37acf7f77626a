/*
 * Code-behind for the bubble symbol placed by the heading view; its constructor only loads the
 * XAML.
 */
using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for TestBubble.xaml
    /// </summary>
    public partial class TestBubble : UserControl
    {
        #region constructor
        public TestBubble()
        {
            InitializeComponent();
        } 
        #endregion
    }
}
