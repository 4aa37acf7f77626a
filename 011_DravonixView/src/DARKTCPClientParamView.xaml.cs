/*
 * A WPF control for TCP client settings: after loading its XAML, it registers the host and port
 * boxes with a TextTracker and fills the heading-type combo box from HeadingType.
 */
using System.Windows.Controls;
using System.Windows;
using IXMETRA;
using Dravonix.Model;
using Dravonix.Work;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for DARKTCPClientParamView.xaml
    /// </summary>
    public partial class DARKTCPClientParamView : UserControl
    {
        TextTracker textTracker;

        public DARKTCPClientParamView()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates textBoxHost, textBoxPort and
            // comboBoxHeadingType; before that call they are still null.
            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100;
            textTracker.AddBox(textBoxHost);
            textTracker.AddBox(textBoxPort);

            InitHeadingType();

        }
        void InitHeadingType()
        {
            SelectionHolder.SetSelections(comboBoxHeadingType, typeof(HeadingType));
        }

    }
}
