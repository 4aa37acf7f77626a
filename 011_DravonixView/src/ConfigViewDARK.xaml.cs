/*
 * Hosts a configuration view whose only code passes port information down to the nested
 * configHEADINGView1 control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Dravonix.Work;
using IXMETRA;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for ConfigView-DARK.xaml
    /// </summary>
    public partial class ConfigView_DARK : UserControl
    {
        public ConfigView_DARK()
        {
            this.InitializeComponent();
        }

        public void SetPorts(IArray<IOSystemPortInfo> commPorts)
        {
            // Forwards commPorts unchanged, and only the heading view receives them here.
            this.configHEADINGView1.SetPorts(commPorts);
        }
    }
}
