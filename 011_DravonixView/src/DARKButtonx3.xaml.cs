/*
 * Defines a user control whose code does nothing beyond loading its XAML in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for DARKButtonx3.xaml
    /// </summary>
    public partial class DARKButtonx3 : UserControl
    {
        public DARKButtonx3()
        {
            InitializeComponent();
        }
    }
}
