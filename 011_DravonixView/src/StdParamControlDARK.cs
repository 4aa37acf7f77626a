/*
 * Builds a settings panel for serial connections. The constructor fills the baud, data-bit,
 * parity, stop-bit and heading-type combo boxes from enum types through SelectionHolder. The
 * COM-port box starts empty and is filled only when the caller passes a port list to SetPorts.
 */
namespace Dravonix.View {
    using System.Windows.Controls;
    using Dravonix.Work;
    using IXMETRA;

    /// <summary>
    /// Interaction logic for StdParamControl-DARK.xaml
    /// </summary>
    public partial class StdParamControlDARK : UserControl {
        public StdParamControlDARK() {
            this.InitializeComponent();

            this.InitBaud();
            this.InitDataBits();
            this.InitParity();
            this.InitStopBits();
            this.InitHeadingType();
        }

        private void InitHeadingType() {
            SelectionHolder.SetSelections(this.comboBoxHeadingType, typeof(HeadingType));
        }

        /// <summary>
        /// b230400 is passed to SelectionHolder as the value to leave out of the baud list.
        /// </summary>
        private void InitBaud() {
            SelectionHolder.SetSelectionsExcept(
				this.comboBoxBaud, typeof(IOSystemBaudRates), "b", 
				"", IOSystemBaudRates.b230400
				);
        }

        /// <summary>
        /// d5 and d6 are passed as the values to leave out of the data-bit list.
        /// </summary>
        private void InitDataBits() {
            SelectionHolder.SetSelectionsExcept(
				this.comboBoxDataBits, typeof(IOSystemDataBits), "d", "",
				IOSystemDataBits.d5, IOSystemDataBits.d6
				);
        }

        private void InitStopBits() {
            SelectionHolder.SetSelections(this.comboBoxStopBits, typeof(IOSystemStopBits));
        }

        private void InitParity() {
            SelectionHolder.SetSelections(this.comboBoxParity, typeof(IOSystemParity));
        }
		
        public void SetPorts(IArray<IOSystemPortInfo> ports) {
            // The list is cleared first, so calling SetPorts again replaces the ports instead of
            // adding duplicates.
            this.comboBoxCOMPort.Items.Clear();
            foreach(IOSystemPortInfo port in ports) {
                if(port.IsAvailable) {
                    SelectionHolder.AddSelector(this.comboBoxCOMPort, port.Name, port.Name);
                } else {
                    // A port that is not available still appears, but disabled, so it cannot be
                    // chosen. For example, a port named COM3 shows as "COM3 (in use)".
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = string.Format("{0} (in use)", port.Name);
                    item.IsEnabled = false;
                    this.comboBoxCOMPort.Items.Add(item);
                }
            }
        }
    }
}
