/*
 * Code-behind for the TargetItemSymbol user control, whose constructor only builds the control
 * from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dravonix.Model;

namespace Dravonix.View
{
    public partial class TargetItemSymbol : UserControl
    {
        // Constructor
        public TargetItemSymbol()
        {
            InitializeComponent();
        }


    }
}
