/*
 * Shows a prompt window with a title, a message and up to two buttons. Their labels and visibility
 * are bound through DataContext = this and refreshed with PropertyChanged. Every constructor
 * chains down to the five-argument one, which fills in the text and shows or collapses both
 * buttons. The static factories then relabel or hide buttons for the OK-only, OK/Cancel,
 * Cancel-only and buttonless variants. OK_Click and Cancel_Click set DialogResult to true or false
 * and close the host window. A buttonless page can instead be made directly clickable, so that
 * mouse releases on the window itself choose the result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlerix.LD6.Infrastructure;


namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Generic Dialog Box!!
    /// </summary>
    public partial class DialogPage : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The default Visibility value is Visible, but the constructor overwrites both fields from
        /// showButtons.
        /// </summary>
        private Visibility yesVisibility = new Visibility();
        private Visibility noVisibility = new Visibility();
        private bool showingError = false;

        private String yesLabel = "Yes";
        private String noLabel = "No";

        /// <summary>
        /// These four flags drive the click-anywhere mode in OnMouseLeftButtonUp. All of them start
        /// false, and only DirectlyClickableNoButtons turns on the first two.
        /// </summary>
        private bool directlyClickable;
        private bool discardFirstLeftClick;
        private bool leftClickReceived;
        private bool rightClickReceived;

        public DialogPage()
            : this("Are you sure?", "Are you sure you want to continue with this action? If you are in any doubt please press No.", true) {
        }
        public DialogPage(string msg)
            : this("Are you sure?", msg, true) {
        }
        public DialogPage(string titleString, string msg)
            : this(titleString, msg, true) {

        }
        public DialogPage(string titleString, string msg, bool showButtons)
            : this(titleString, msg, showButtons, LD6Screens.LD6) {
        }
        /// <summary>
        /// The other constructors end here. Bindings to YesVisibility, YesLabel and the rest need
        /// DataContext = this, which is assigned after the fields are filled.
        /// </summary>
        public DialogPage(string titleString, string msg, bool showButtons, System.Windows.Forms.Screen screen)
            : base(screen) {
            InitializeComponent();
            title.Content = titleString;
            question.Text = msg;
            YesVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed;
            NoVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed;
            directlyClickable = false;
            discardFirstLeftClick = false;
            leftClickReceived = false;
            rightClickReceived = false;
            this.DataContext = this;
        }

        /// <summary>
        /// Shows a simple window with one OK button with no messing!
        /// </summary>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static DialogPage ConfirmWindow(string title, string msg) {
            return ConfirmWindow(title, msg, LD6Screens.LD6);
        }

        /// <summary>
        /// No is collapsed, so the Yes button, relabeled OK, is the only button shown and closes
        /// the page with a true result.
        /// </summary>
        public static DialogPage ConfirmWindow(string title, string msg, System.Windows.Forms.Screen screen) {
            DialogPage page = new DialogPage(title, msg, true, screen);
            page.YesLabel = "OK";
            page.NoVisibility = Visibility.Collapsed; //No in this context is really "Cancel"
            return page;
        }

        /// <summary>
        /// Keeps the default Yes and No labels and shows both buttons.
        /// </summary>
        public static DialogPage YesNoWindow(string title, string msg) {
            return new DialogPage(title, msg, true);
        }

        public bool ShowingError {
            get { return showingError; }
            set { showingError = value; }
        }

        /// <summary>
        /// The setters raise PropertyChanged, so a factory can change labels or visibility after
        /// construction and the bound buttons follow.
        /// </summary>
        public Visibility YesVisibility {
            get { return yesVisibility; }
            set {
                yesVisibility = value;
                RaisePropertyChanged("YesVisibility");
            }
        }

        public Visibility NoVisibility {
            get { return noVisibility; }
            set {
                noVisibility = value;
                RaisePropertyChanged("NoVisibility");
            }
        }

        public String YesLabel {
            get { return yesLabel; }
            set {
                yesLabel = value;
                RaisePropertyChanged("YesLabel");
            }
        }

        public String NoLabel {
            get { return noLabel; }
            set {
                noLabel = value;
                RaisePropertyChanged("NoLabel");
            }
        }

        private bool DirectlyClickable {
            get { return directlyClickable; }
            set {
                directlyClickable = value;
                RaisePropertyChanged("directlyClickable");
            }
        }

        private bool DiscardFirstLeftClick {
            get { return discardFirstLeftClick; }
            set {
                discardFirstLeftClick = value;
                RaisePropertyChanged("discardFirstLeftClick");
            }
        }

        /// <summary>
        /// The catch swallows the exception WPF raises when DialogResult is set on a window not
        /// opened with ShowDialog. This way a page opened with Show still closes.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e) {
            try {
                this.DialogResult = false;
            }
            catch  {
                //do nothing
            }
            // Closes the window that hosts this element, after the result has been recorded.
            Window w = Window.GetWindow(this);
            w.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            try {
                this.DialogResult = true;
            }
            catch {
                //do nothing
            }
            Window w = Window.GetWindow(this);
            w.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// In click-anywhere mode a right-button release only arms the OK outcome. The result is
        /// decided on the next left release that is not discarded.
        /// </summary>
        protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e) {
            if (DirectlyClickable) {
                rightClickReceived = true;
            }
        }

        /// <summary>
        /// Example with DiscardFirstLeftClick on: a left release is discarded and marks
        /// leftClickReceived, a right release arms OK, and the next left release calls OK_Click
        /// with DialogResult true. Without that right release, the second left release cancels.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e) {
            if (!DirectlyClickable) {
                base.OnMouseLeftButtonUp(e);
                return;
            }

            // Only the first left release is swallowed. Once leftClickReceived is set, every later
            // left release decides the result.
            if (DiscardFirstLeftClick && !leftClickReceived) {
                leftClickReceived = true;
                return;
            }

            if (rightClickReceived) {
                // The handlers get a null sender and null args because neither of them reads
                // these.
                OK_Click(null, null);
            }
            else {
                Cancel_Click(null, null);
            }
        }

        /// <summary>
        /// Builds through the one-argument constructor, so the title stays "Are you sure?".
        /// </summary>
        public static DialogPage NoButtons(string message) {
            DialogPage page = new DialogPage(message);
            page.YesVisibility = Visibility.Collapsed;
            page.NoVisibility = Visibility.Collapsed;
            return page;
        }

        public static DialogPage NoButtons(string title, string message) {
            DialogPage page = new DialogPage(title, message);
            page.YesVisibility = Visibility.Collapsed;
            page.NoVisibility = Visibility.Collapsed;
            return page;
        }

        public static DialogPage OKOnly(string title, string message) {
            DialogPage page = new DialogPage(title, message);
            page.YesLabel = "OK";
            page.NoVisibility = Visibility.Collapsed;
            return page;
        }

        public static DialogPage OKCancel(string title, string message) {
            DialogPage page = new DialogPage(title, message);
            page.YesLabel = "OK";
            page.NoLabel = "Cancel";
            return page;
        }

        public static DialogPage CancelOnly(string title, string message) {
            DialogPage page = new DialogPage(title, message);
            page.NoLabel = "Cancel";
            page.YesVisibility = Visibility.Collapsed;
            return page;
        }

        /// <summary>
        /// This is the only way into click-anywhere mode, and it is layered on a page with both
        /// buttons collapsed.
        /// </summary>
        private static DialogPage DirectlyClickableNoButtons(string title, string message, bool discardFirstLeftClick) {
            DialogPage page = NoButtons(title, message);
            page.DirectlyClickable = true;
            page.DiscardFirstLeftClick = discardFirstLeftClick;
            return page;
        }

        /// <summary>
        /// Uses click-anywhere mode with the first left release discarded, so a later left release
        /// gives OK only if a right-button release came before it.
        /// </summary>
        public static DialogPage Screen1CalibrationConfirmationPage() {
            return DirectlyClickableNoButtons("Calibrate screen 1", "Touch and hold anywhere for 5s, then release, to initiate a calibration of the internal display.\r\rTap anywhere to cancel", true);
        }

        public static DialogPage Screen1CalibrationRefusalPage() {
            return CancelOnly("Calibrate screen 1", "Calibration of Screeen 1 is not accessible via this route.\r\rPress Cancel to return");
        }
    }
}
