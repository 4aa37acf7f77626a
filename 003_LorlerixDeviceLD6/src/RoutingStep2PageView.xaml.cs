/*
 * Code-behind for the RoutingStep2 page view; its constructor only calls InitializeComponent to
 * build the layout declared in the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API;
using Lorlerix.API.Logging;
namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Interaction logic for RoutingStep2PageView.xaml
    /// </summary>
    public partial class RoutingStep2PageView : UserControl
    {
        public RoutingStep2PageView()
        {
            InitializeComponent();
        }
    }
}
