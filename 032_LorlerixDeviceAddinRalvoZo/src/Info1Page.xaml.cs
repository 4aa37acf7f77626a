/*
 * Shows module information: the constructor loads the layout, makes the page its own binding
 * source and gives the shared VeltaVel instance's module data to two named child controls.
 */
using System.Windows;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for Info1Page.xaml
    /// </summary>
    public partial class Info1Page : System.Windows.Controls.Page
    {
        public Info1Page()
        {
            this.InitializeComponent();
            // Bindings without their own source resolve against this page.
            this.DataContext = this;
            
            this.moduleInfo.ModuleInfo = VeltaVel.Instance.Module;
            this.oem6ModelNumber.DataContext = VeltaVel.Instance;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
