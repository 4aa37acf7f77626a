/*
 * Shutdown panel that turns its two button clicks into the public events CancelClicked and
 * ShutdownButtonClicked, with the panel itself as the sender.
 */
namespace Dravonix.View {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;
    using IXMETRA;

    // $BEGINIGNORE$
    public partial class ShutDownView_DARK : UserControl {
        // $ENDIGNORE$

        /// <summary>
        /// Constructor.
        /// </summary>       
        public ShutDownView_DARK() {
            this.InitializeComponent();
        }

        public event EventHandler CancelClicked;

        /// <summary>
        /// Raises CancelClicked through Utility.FireHandler, with this panel as the sender.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e) {
            Utility.FireHandler(this.CancelClicked, this);
        }

        public event EventHandler ShutdownButtonClicked;

        /// <summary>
        /// Raises ShutdownButtonClicked in the same way.
        /// </summary>
        private void Button_Click_ShutDown(object sender, System.Windows.RoutedEventArgs e) {
            Utility.FireHandler(this.ShutdownButtonClicked, this);
        }
    }
}
