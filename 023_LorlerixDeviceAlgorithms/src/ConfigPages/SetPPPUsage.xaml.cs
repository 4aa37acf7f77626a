/*
 * Shows the current PPP service and lets the user switch it to its counterpart after a
 * confirmation dialog. CurrentService and AlternativeService are worked out from
 * Algorithms.Instance.PPPService on every read, so after a switch the handler raises change
 * notifications for both and then asks Algorithms to reconfigure its service states.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Lorlerix.API;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Algorithms.ConfigPages
{
    /// <summary>
    /// Interaction logic for SetPPPUsage.xaml
    /// </summary>
    public partial class SetPPPUsage : Page, INotifyPropertyChanged
    {
        public SetPPPUsage()
        {
            InitializeComponent();

            // Bindings in the page resolve against its own properties.
            this.DataContext = this;
        }

        #region Properties

        /// <summary>
        /// Gets the current PPP service.
        /// </summary>
        public string CurrentService
        {
            get
            {
                // Unknown is shown as null, so the bound text is empty instead of the enum name.
                if (Algorithms.Instance.PPPService != PositionService.Unknown)
                    return Algorithms.Instance.PPPService.ToString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the opposite of the currently selected PPP service.
        /// </summary>
        public string AlternativeService
        {
            get 
            {
                // For example, while PPPService is Apex this returns "Apex3"; for any service
                // other than Apex or Apex3 it returns null.
                PositionService p = this.OppositeOf(Algorithms.Instance.PPPService);

                if (p != PositionService.Unknown)
                    return p.ToString();
                else
                    return null;
            }
        }

        #endregion 

        private void LD6LCDActionButton_Click(object sender, RoutedEventArgs e)
        {
            var page = new Lorlerix.Device.Generic.UI.DialogPage("This change requires a reset of the solutions output port and may lead to a loss of position data.");
            page.ShowDialog();

            // DialogResult is a nullable bool, so only an explicit true confirms; false or null
            // leaves the service unchanged.
            if (page.DialogResult == true)
            {
                // Swaps Apex and Apex3; any other current value makes OppositeOf return Unknown,
                // and Unknown is what gets assigned.
                Algorithms.Instance.PPPService = this.OppositeOf(Algorithms.Instance.PPPService);
                RaisePropertyChanged("CurrentService");
                RaisePropertyChanged("AlternativeService");

                // Runs after both notifications, once the new service is already stored in
                // Algorithms.
                Algorithms.Instance.ReconfigureServiceStates();
            }
        }

        /// <summary>
        /// Maps each of the two PPP services onto the other and every other value onto Unknown.
        /// </summary>
        private PositionService OppositeOf(PositionService service)
        {
            switch (service)
            {
                case PositionService.Apex:
                    return PositionService.Apex3;

                case PositionService.Apex3:
                    return PositionService.Apex;

                default:
                    return PositionService.Unknown;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
