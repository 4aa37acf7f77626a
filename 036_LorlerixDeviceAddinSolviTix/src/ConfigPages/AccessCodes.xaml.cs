/*
 * Access code page bound to itself. The C2 property is read through data binding, and the C3
 * button opens a modal entry dialog for a six-character alphanumeric code.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using System.ComponentModel;


namespace Lorlerix.DeviceAddin.SolviTix.ConfigPages
{
    /// <summary>
    /// Interaction logic for AccessCodes.xaml
    /// </summary>
    public partial class AccessCodes : Page, INotifyPropertyChanged 
    {
        private EditAccessCodePage editC3;
        private ICorrectionDeviceConfig norvevo = AddInUI.Instance.Norvevo;

        #region Constructor
        public AccessCodes()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this page, and PropertyChanged tells them when
            // C2 should be read again.
            this.DataContext = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        private void norvevo_AccessCodesChanged()
        {
            RaisePropertyChanged("C2");
            AddInUI.LogEvent("Access code changed", EventType.Information);
        }

        /// <summary>
        /// C2 access code, currently always empty
        /// </summary>
        public string C2
        {
            get 
            {
                return ""; 
            }
        }

        #region C3 Access Code
        private void c3Button_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is built on every click and opened over the navigator's current page
            // index.
            editC3 = new EditAccessCodePage(EditAccessCodePage.Mode.AlphaNumeric);
            editC3.CodeEntered += editC3_CodeEntered;
            editC3.PageIndex = Lorlerix.DeviceAddin.SolviTix.DeviceWindow.Navigator.CurrentIndex;
            editC3.PageTitle = "Enter C3 Code:";
            editC3.CodeLength = 6;
            editC3.ShowVerifyCode = false;

            editC3.ShowDialog();
            // ShowDialog blocks until the dialog closes, so the handler is detached only after any
            // code has been entered.
            editC3.CodeEntered -= editC3_CodeEntered;
        }

        void editC3_CodeEntered(string newCode)
        {
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nothing is subscribed, so raising it without this
            // check would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
