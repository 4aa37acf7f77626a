using System.Windows.Controls;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Module information of the LBR1 (name, firmware, serial number) as its proxy reports it.
    /// </summary>
    public partial class Info1Page : Page
    {
        public Info1Page()
        {
            InitializeComponent();
            moduleInfo.ModuleInfo = SeptentrioLBR1.Instance.Controller;
        }
    }
}
