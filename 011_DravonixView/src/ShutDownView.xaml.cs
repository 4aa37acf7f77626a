/*
 * Code-behind for a XAML view that raises CancelClicked or ShutdownButtonClicked, with itself as
 * sender, when the matching button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXMETRA;

namespace Dravonix.View
{
    public partial class ShutDownView : UserControl
    {
        /// <summary>
        /// The view acts on neither click itself; listeners must subscribe to respond.
        /// </summary>
        public event EventHandler CancelClicked;
        public event EventHandler ShutdownButtonClicked;

        public ShutDownView()
        {
            InitializeComponent();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            IXMETRA.Utility.FireHandler(CancelClicked, this);
        }

        private void Button_Click_ShutDown(object sender, RoutedEventArgs e)
        {
            IXMETRA.Utility.FireHandler(ShutdownButtonClicked, this);
        }
    }
}
