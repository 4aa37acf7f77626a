/*
 * A splash window loaded from its XAML that exposes the progress bar defined in the markup and
 * holds a BackgroundWorker. The worker is only stored and returned; this class neither starts it
 * nor reads its progress.
 */
namespace Lorlerix.Device.Generic.UI {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    
    
    /// <summary>
    /// LD6LCDSplashScreen
    /// </summary>
    public class LD6LCDSplashScreen : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        
        internal System.Windows.Controls.ProgressBar progressBar;
        
        private bool _contentLoaded;

        /// <summary>
        /// Initializes the LD6LCDSplashScreen class.
        /// </summary>
        /// <returns>Nothing.</returns>
        public LD6LCDSplashScreen() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Holds whatever worker a caller assigns; assigning one has no other effect in this class.
        /// </summary>
        public BackgroundWorker BackGroundWorker {
            get {
                return this.backgroundWorker;
            }
            set {
                this.backgroundWorker = value;
            }
        }
        
        /// <summary>
        /// Only the first call loads the markup; loading calls Connect, whose one case assigns
        /// progressBar.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Lorlerix.Device.Generic.UI;component/controls/ld6lcd/ld6lcdsplashscreen.xaml" +
                    "", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.progressBar = ((System.Windows.Controls.ProgressBar)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}
