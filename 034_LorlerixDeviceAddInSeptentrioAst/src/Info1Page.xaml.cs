/*
 * Shows the receiver's module information by giving the shared SeptentrioAsteRx2 instance's Module
 * to the moduleInfo control. The Loaded and Unloaded handlers have empty bodies.
 */
using System.Windows;
using System.Windows.Controls;

using Lorlerix.Device.Generic.UI;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API.GNSSDevice;
using IXMETRA.GNSS;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{    
    /// <summary>
    /// Interaction logic for Info1Page.xaml
    /// </summary>
    public partial class Info1Page : Page
    {
        #region Construction and Destruction

        public Info1Page()
        {
            InitializeComponent();
            // XAML bindings on this page resolve against the page object itself.
            this.DataContext = this;
            this.moduleInfo.ModuleInfo = SeptentrioAsteRx2.Instance.Module;            
        }        

        #endregion Construction and Destruction

        #region Event handlers

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {            
        }

        #endregion Event handlers
    }
}
