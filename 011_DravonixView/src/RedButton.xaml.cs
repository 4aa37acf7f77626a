/*
 * Code-behind for a user control defined wholly in XAML; its constructor does nothing but load
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
    public partial class RedButton : UserControl
    {
        public RedButton()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
