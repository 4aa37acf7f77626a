/*
 * Code-behind for a user control; its only logic is the constructor loading the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// Copy for DARK
    /// </summary>
    public partial class ConfigTARGETTabView : UserControl
    {
        public ConfigTARGETTabView()
        {
            InitializeComponent();
        }
    }

}
