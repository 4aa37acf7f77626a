/*
 * Code-behind for a user control whose appearance is defined wholly in XAML; its constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
    public partial class MotionArrowControl : UserControl
    {
        public MotionArrowControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
