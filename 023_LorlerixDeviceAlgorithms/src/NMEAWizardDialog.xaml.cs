/*
 * Hosts the NMEA wizard in a dialog window. The constructor creates the view model, subscribes to
 * its close request and makes it the DataContext. When the view model asks to close, DialogResult
 * is set from whether Result holds a setup. Callers read Result after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
    public partial class NMEAWizardDialog : StaticLD6LCDWindow
    {
        private NMEAWizardViewModel nmeaWizardViewModel;
        public NMEAWizardDialog()
        {
            InitializeComponent();
            // The page index is the navigator's current index with ".15" appended. For example, an
            // index that renders as "4" gives "4.15".
            nmeaWizardViewModel = new NMEAWizardViewModel(DeviceWindow.Navigator.CurrentIndex + "." + 15);
            nmeaWizardViewModel.RequestClose += OnViewModelRequestClose;
            this.DataContext = nmeaWizardViewModel;
        }

        public NMEASetup Result
        {
            get
            {
                return nmeaWizardViewModel.NMEASetup;
            }
        }

        /// <summary>
        /// Closing sets DialogResult to false when there is no setup; otherwise DialogResult
        /// is set to true.
        /// </summary>
        private void OnViewModelRequestClose(object sender, EventArgs e)
        {
            if (Result == null)
                DialogResult = false;
            else
                DialogResult = true;
        }
        public NMEAWizardViewModel NMEAWizardViewModel
        {
            get
            {
                return nmeaWizardViewModel;
            }
        }


    }
}
