/*
 * Error popup control; its code only loads the XAML-defined layout, so any text or behaviour it
 * shows comes from that markup and its bindings.
 */
namespace Dravonix.View {
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
	using IXMETRA;

    // $BEGINIGNORE$
	public partial class ErrorPopup : UserControl {
        // $ENDIGNORE$

        /// <summary>
        /// Constructor.
        /// </summary>        
		public ErrorPopup() {
            this.InitializeComponent();
        }
    }
}
