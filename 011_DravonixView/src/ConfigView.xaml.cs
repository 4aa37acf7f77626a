/*
 * Configuration container whose only logic passes the list of available communication ports on to
 * its embedded heading configuration view.
 */
namespace Dravonix.View {
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using IXMETRA;
    using Dravonix.Work;
    using Dravonix.Model;

    // $BEGINIGNORE$
    public partial class ConfigView : UserControl {
        // $ENDIGNORE$

        public ConfigView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passes the port list unchanged to configHEADINGView1.
        /// </summary>
        public void SetPorts(IArray<IOSystemPortInfo> commPorts) {
            configHEADINGView1.SetPorts(commPorts);
        }
    }
}
