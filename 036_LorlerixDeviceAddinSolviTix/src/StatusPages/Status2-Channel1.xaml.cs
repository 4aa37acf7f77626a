/*
 * Defines two channel status pages that differ only in the index they pass to the MonitorPage base
 * constructor: 0 for Status2Channel1 and 1 for Status3Channel2.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.DeviceAddin.SolviTix.Code;

namespace Lorlerix.DeviceAddin.SolviTix.StatusPages
{
    /// <summary>
    /// Interaction logic for Status2-Channel1.xaml
    /// </summary>
    public partial class Status2Channel1 : MonitorPage
    {
        /// <summary>
        /// Passes 0 to the base constructor before the XAML content is built.
        /// </summary>
        public Status2Channel1()
            : base(0)
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for Status3-Channel2.xaml
    /// </summary>
    public partial class Status3Channel2 : MonitorPage
    {
        /// <summary>
        /// Passes 1 to the base constructor, the only difference from Status2Channel1.
        /// </summary>
        public Status3Channel2()
            : base(1)
        {
            InitializeComponent();
        }
    }
}
