/*
 * Collects a fixed-length code one character at a time from the chars wheel, then passes it to a
 * verifier and on to CodeEntered subscribers. Insert appends the wheel's selected item to the
 * private code string and mirrors it, or asterisks, into txt_newCode. Once the shown text reaches
 * CodeLength, the next Insert runs VerifyAndPerformAction instead. After the verifier accepts, the
 * buttons lock and an optional timer starts. Setting VerifyCode removes that timer, while
 * ActionTimedOut clears the entry and unlocks the page. PasswordEntry prepares a three-digit,
 * obscured variant that closes itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Lorlerix.LD6.Infrastructure;
using IXMETRA;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for EditAccessCodePage.xaml
    /// </summary>
    public partial class EditAccessCodePage : StaticLD6LCDWindow, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Numeric fills the wheel with the digits 0 to 9; AlphaNumeric calls loadList with no
        /// arguments.
        /// </summary>
        public enum Mode
        {
            AlphaNumeric,
            Numeric
        }
        public delegate void CodeEnteredHandler(string newCode);
        /// <summary>
        /// Decides whether a full code may be acted on; a false result changes nothing, so the next
        /// Insert tries the same code again.
        /// </summary>
        public delegate bool VerifyCodeHandler(string newCode);

        private string title = "";
        private string status = "";
        /// <summary>
        /// Both Insert_Click and txt_newCode_TextChanged compare against this to detect a complete
        /// code.
        /// </summary>
        private int codeLength = 4;
        /// <summary>
        /// Placeholder text; ActionTimedOut puts the same text back.
        /// </summary>
        private string verifyCode = "????";
        private string codeLabel = "New Code:";


        /// <summary>
        /// The real characters. txt_newCode may show asterisks instead, but always has the same
        /// length, which Delete_Click relies on when trimming both.
        /// </summary>
        private string code = "";

        public event CodeEnteredHandler CodeEntered;
        /// <summary>
        /// A single replaceable verifier rather than an event; it is invoked directly, and
        /// Window_Unloaded sets it to null.
        /// </summary>
        public VerifyCodeHandler VerifyEnteredCode;

        public EditAccessCodePage() : this(Mode.AlphaNumeric)
        { }

        public EditAccessCodePage(Mode mode)
        {
            InitializeComponent();
            // The default verifier asks the user to confirm through a DialogPage.
            VerifyEnteredCode = new VerifyCodeHandler(ConfirmCode);
            this.ActionButtonLabel = "Send";

            if (mode == Mode.Numeric)
            {
                ObservableCollection<TextWheelItem> items = new ObservableCollection<TextWheelItem>();
                items.Add(new TextWheelItem("0"));
                items.Add(new TextWheelItem("1"));
                items.Add(new TextWheelItem("2"));
                items.Add(new TextWheelItem("3"));
                items.Add(new TextWheelItem("4"));
                items.Add(new TextWheelItem("5"));
                items.Add(new TextWheelItem("6"));
                items.Add(new TextWheelItem("7"));
                items.Add(new TextWheelItem("8"));
                items.Add(new TextWheelItem("9"));
                this.chars.loadList(items,0);
            }
            else
            {
                this.chars.loadList();
            }

            this.TimeOut = System.TimeSpan.Zero; // default is to have no timeout
            // Bindings under DataContainer resolve against this page, which raises PropertyChanged
            // for them.
            this.DataContainer.DataContext = this;
        }

        /// <summary>
        /// Digits only, three characters shown as asterisks, no verification-code panel, and the
        /// page closes right after the verifier accepts and CodeEntered has run.
        /// </summary>
        public static EditAccessCodePage PasswordEntry(VerifyCodeHandler codeVerifier)
        {
            EditAccessCodePage page = new EditAccessCodePage(Mode.Numeric);
            
            page.VerifyEnteredCode = codeVerifier;
            page.AutoClose = true;
            page.ObscureCode = true;

            // An empty PageIndex makes PageTitle return the bare title.
            page.PageIndex = "";
            page.PageTitle = "Enter System Access Code:";
            page.CodeLabel = "Access code:";
            page.ActionButtonLabel = "Confirm";
            page.CodeLength = 3;

            page.ShowVerifyCode = false;
            page.Verify = false;

            return page;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            VerifyEnteredCode = null;
        }

        public string PageTitle
        {
            get
            {
                // For example, PageIndex "3" and title "Access" give "3-E: Access". Only the title
                // setter raises the change, so PageIndex should be set first.
                if (!string.IsNullOrEmpty(PageIndex))
                {
                    return PageIndex + "-E: " + this.title;
                }
                else
                {
                    return this.title;
                }
            }

            set
            {
                this.title = value;
                RaisePropertyChanged("PageTitle");
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                RaisePropertyChanged("Status");
            }
        }

        public string CodeLabel
        {
            get { return codeLabel; }
            set
            {
                codeLabel = value;
                RaisePropertyChanged("CodeLabel");
            }
        }

        public string ActionButtonLabel { get; set; }

        public System.TimeSpan TimeOut { get; set; }
                
        public int CodeLength 
        {
            get { return codeLength; }
            set
            {
                codeLength = value;
                RaisePropertyChanged("CodeLength");
            }
        }

        public string VerifyCode
        {
            get { return verifyCode; }
            set
            {
                // Setting this removes the pending ActionTimedOut callback and re-enables Cancel,
                // while Insert and Delete stay locked.
                Timer.Current.Remove(ActionTimedOut);
                verifyCode = value;
                RaisePropertyChanged("VerifyCode");
                this.btnCancel.IsEnabled = true;
             }
        }

        public bool ShowVerifyCode
        {
            get { return verificationCodePanel.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                verificationCodePanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        
        public bool ObscureCode { get; set; }

        public bool AutoClose { get; set; }

        public bool Verify { get; set; }

        private bool ConfirmCode(string newCode)
        {
            // Blocks until the dialog closes; a null DialogResult counts as a rejection.
            DialogPage page = new DialogPage();
            page.ShowDialog();
            return (page.DialogResult ?? false);
        }

       
        private void VerifyAndPerformAction(string code)
        {
            if (VerifyEnteredCode(code))
            {
                // Locks editing while the code is acted on. ActionTimedOut unlocks all three
                // buttons; VerifyCode unlocks only Cancel.
                this.btnInsert.IsEnabled = false;
                this.btnDelete.IsEnabled = false;
                this.btnCancel.IsEnabled = false;
                
                // The timer starts before CodeEntered runs, so a subscriber that sets VerifyCode
                // synchronously already removes it. A zero TimeOut, the constructor default,
                // starts no timer.
                if (this.TimeOut != System.TimeSpan.Zero)
                {
                    Timer.Current.SetToFireAfter(this.ActionTimedOut, this.TimeOut);
                }

                if (CodeEntered != null)
                {
                    CodeEntered(code);
                }

                // Removing the timer before closing keeps the timeout dialog from appearing for a
                // closed page.
                if (AutoClose)
                {
                    Timer.Current.Remove(ActionTimedOut);
                    Close();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (code.Length > 0)
            {
                code = code.Substring(0, code.Length - 1);
                this.txt_newCode.Text = this.txt_newCode.Text.Substring(0, this.txt_newCode.Text.Length - 1);
            }
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            // At full length Insert submits instead of appending, so the code never grows past
            // CodeLength.
            if (this.txt_newCode.Text.Length == CodeLength)
            {
                VerifyAndPerformAction(code);
                return;
            }
            code += chars.SelectedItem.Name.ToString();
            txt_newCode.Text = ObscureCode ? new string('*', code.Length) : code;
        }

        private void txt_newCode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The button font is a fixed 3.5 mm converted to pixels and is reapplied on every text
            // change.
            MillimeterToPixelConverter converter = new MillimeterToPixelConverter();
            var result = converter.Convert(3.5, typeof(double), new object(), CultureInfo.CurrentUICulture);
            double fontsize = (double)result;

            // At full length the insert button shows ActionButtonLabel, such as "Send" or
            // "Confirm", and switches to its final stage.
            if (code.Length == CodeLength)
            {
                insertLabel.Content = ActionButtonLabel;
                this.btnInsert.IsFinalStage = true;
            }
            else
            {
                insertLabel.Content = "Insert";
                this.btnInsert.IsFinalStage = false;
            }
            this.btnInsert.FontSize = fontsize;

        }

        /// <summary>
        /// Runs when no VerifyCode arrived within TimeOut. After the error dialog is dismissed, the
        /// entry is cleared and every button is unlocked for a new attempt.
        /// </summary>
        void ActionTimedOut(object sender, System.EventArgs args)
        {
            DialogPage.OKOnly("Error sending code", "Please re-enter code").ShowDialog();
            code = "";
            this.txt_newCode.Text = "";
            // Going through the setter also removes the timer callback and raises the change.
            VerifyCode = "????";
            this.btnInsert.IsEnabled = true;
            this.btnDelete.IsEnabled = true;
            this.btnCancel.IsEnabled = true;
           }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion

   }
}
