/*
 * Sets up the TCP client parameter control. The host and port boxes go to a TextTracker kept in a
 * field, and the heading-type combo box is filled from the HeadingType enum.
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
    /// Interaction logic for TCPClientParamView.xaml
    /// </summary>
    public partial class TCPClientParamView : UserControl
    {
        private TextTracker textTracker;

        public TCPClientParamView()
        {
            InitializeComponent();

            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100.0;
            textTracker.AddBox(this.textBoxHost);
            textTracker.AddBox(this.textBoxPort);

            InitHeadingType();
        }

        private void InitHeadingType()
        {
            // Hands over the whole HeadingType type instead of adding label and value pairs one by
            // one.
            SelectionHolder.SetSelections(this.comboBoxHeadingType, typeof(HeadingType));
        }
    }
}
