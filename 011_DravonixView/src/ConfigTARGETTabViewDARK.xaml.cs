/*
 * Code-behind for a user control whose constructor only loads its XAML layout; it declares no
 * fields, handlers or methods of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Dravonix.Model;
using System.Windows.Media.Effects;
using IXMETRA;
using Dravonix.Work;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for ConfigTARGETTabViewDARK.xaml
    /// </summary>
    public partial class ConfigTARGETTabViewDARK : UserControl
    {

        #region Constructors
        public ConfigTARGETTabViewDARK()
        {
            InitializeComponent();
            
        }
        #endregion


    }
}
