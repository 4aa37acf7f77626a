/*
 * A modal page built on the full-screen LCD window that shows a title and a set of keyed values
 * handed over with a key order list. Yes and No buttons have labels and visibility that are bound
 * properties. The constructors chain down to one that loads the data and makes both buttons
 * visible or collapsed, and the static factories then relabel or hide buttons for common prompts.
 * Either button sets DialogResult and closes the window. In direct-click mode the buttons are not
 * used: a right mouse release arms an OK result, and the next left release closes with OK or,
 * without a prior right release, with Cancel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlerix.API.Logging;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for DataDictionaryDialogPage.xaml
    /// </summary>
    public partial class DataDictionaryDialogPage : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        private Visibility yesVisibility;
        private Visibility noVisibility;
        private bool showingError = false;

        // Added as a kludge to latch errors during ECU bootup. Only the error
        // report displays in this section seem to require it.  The flags are
        // used to discard a click that was occuring prematurely as a result
        // of the ECU rebooting after a connection failure.
        private bool directlyClickable;
        /// <summary>
        /// When true, the first left release in direct-click mode is only recorded and never acted
        /// on.
        /// </summary>
        private bool discardFirstLeftClick;
        /// <summary>
        /// Set by the first discarded left release, so that later left releases are acted on.
        /// </summary>
        private bool leftClickReceived;
        /// <summary>
        /// Latched by any right release in direct-click mode and never cleared here. It turns the
        /// next acted-on left release into OK.
        /// </summary>
        private bool rightClickReceived;

        /// <summary>
        /// Uses the default title "Are you sure?" and shows both buttons.
        /// </summary>
        public DataDictionaryDialogPage(List<string> order, Dictionary<string, object> data) :
            this("Are you sure?", order, data)
        {
        }

        public DataDictionaryDialogPage(string titleString, List<string> order, Dictionary<string, object> data) :
            this(titleString, order, data, true)
        {
        }
        public DataDictionaryDialogPage(string titleString, List<string> order, Dictionary<string, object> data, bool showButtons)
        {
            this.InitializeComponent();
            title.Content = titleString;
            // Hands the key order and values to the named Data element, with the two trailing
            // arguments passed as null.
            Data.LoadDictionary(order, data, null, null);
            YesVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed;
            NoVisibility = showButtons ? Visibility.Visible : Visibility.Collapsed;
            directlyClickable = false;
            discardFirstLeftClick = false;
            leftClickReceived = false;
            rightClickReceived = false;

            // Set last, so bindings first read the values the constructor has already settled.
            // Factory changes made afterwards reach them through PropertyChanged.
            this.DataContext = this;
        }

        public static DataDictionaryDialogPage ConfirmWindow(string title, List<string> order, Dictionary<string, object> data)
        {
            // Gives the same result as OKOnly: Yes is relabeled OK and No is hidden, leaving one
            // button that yields true.
            DataDictionaryDialogPage page = new DataDictionaryDialogPage(title, order, data);
            page.YesLabel = "OK";
            page.NoVisibility = Visibility.Collapsed;
            return page;
        }
        public static DataDictionaryDialogPage YesNoWindow(string title, List<string> order, Dictionary<string, object> data)
        {
            return new DataDictionaryDialogPage(title, order, data);
        }

        public bool ShowingError
        {
            get { return showingError; }
            set
            {
                showingError = value;
            }
        }

        public Visibility YesVisibility
        {
            get { return yesVisibility; }
            set
            {
                this.yesVisibility = value;
                RaisePropertyChanged("YesVisibility");
            }
        }


        public Visibility NoVisibility
        {
            get { return noVisibility; }
            set
            {
                this.noVisibility = value;
                RaisePropertyChanged("NoVisibility");
            }
        }

        private string yesLabel = "Yes";
        public string YesLabel
        {
            get { return yesLabel; }
            set
            {
                yesLabel = value;
                RaisePropertyChanged("YesLabel");
            }
        }

        private string noLabel = "No";
        public string NoLabel
        {
            get { return noLabel; }
            set
            {
                noLabel = value;
                RaisePropertyChanged("NoLabel");
            }
        }

        private bool DirectlyClickable
        {
            get { return directlyClickable; }
            set
            {
                directlyClickable = value;
                RaisePropertyChanged("directlyClickable");
            }
        }

        private bool DiscardFirstLeftClick
        {
            get { return discardFirstLeftClick; }
            set
            {
                discardFirstLeftClick = value;
                RaisePropertyChanged("discardFirstLeftClick");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog; WPF
            // throws InvalidOperationException otherwise.
            DialogResult = false;
            // GetWindow finds the window hosting this element, which is the page itself.
            Window.GetWindow(this).Close();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only records the release. The dialog closes on the following left release.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if (DirectlyClickable)
            {
                rightClickReceived = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Outside direct-click mode the normal left-button handling runs.
            if (!DirectlyClickable)
            {
                base.OnMouseLeftButtonUp(e);
                return;
            }

            // Example with discarding on: the first left release is swallowed and flagged. A
            // second left release then closes with Cancel, or with OK if a right release came in
            // between.
            if (DiscardFirstLeftClick && !leftClickReceived)
            {
                leftClickReceived = true;
                return;
            }

            // Null sender and arguments are passed because neither handler reads them.
            if (rightClickReceived)
            {
                this.OK_Click(null, null);
            }
            else
            {
                this.Cancel_Click(null, null);
            }
        }


        // Support for non-interactive data display pages
        public static DataDictionaryDialogPage NoButtons(List<string> order, Dictionary<string, object> data)
        {
            // Goes through the two-argument constructor, so the title is "Are you sure?".
            DataDictionaryDialogPage page = new DataDictionaryDialogPage(order, data);
            page.YesVisibility = Visibility.Collapsed;
            page.NoVisibility = Visibility.Collapsed;
            return page;
        }
        public static DataDictionaryDialogPage NoButtons(string title, List<string> order, Dictionary<string, object> data)
        {
            DataDictionaryDialogPage page = new DataDictionaryDialogPage(title, order, data);
            page.YesVisibility = Visibility.Collapsed;
            page.NoVisibility = Visibility.Collapsed;
            return page;
        }

        // Support for relabeling
        public static DataDictionaryDialogPage OKOnly(string title, List<string> order, Dictionary<string, object> data)
        {
            DataDictionaryDialogPage page = new DataDictionaryDialogPage(title, order, data);
            page.YesLabel = "OK";
            page.NoVisibility = Visibility.Collapsed;
            return page;
        }
        public static DataDictionaryDialogPage OKCancel(string title, List<string> order, Dictionary<string, object> data)
        {
            DataDictionaryDialogPage page = new DataDictionaryDialogPage(title, order, data);
            page.YesLabel = "OK";
            page.NoLabel = "Cancel";
            return page;
        }
        /// <summary>
        /// Only the No button remains, labeled Cancel, so answering through a button can only give
        /// false.
        /// </summary>
        public static DataDictionaryDialogPage CancelOnly(string title, List<string> order, Dictionary<string, object> data)
        {
            DataDictionaryDialogPage page = new DataDictionaryDialogPage(title, order, data);
            page.NoLabel = "Cancel";
            page.YesVisibility = Visibility.Collapsed;
            return page;
        }

        /// <summary>
        /// With both buttons collapsed, mouse releases on the page are the only way to answer it.
        /// </summary>
        private static DataDictionaryDialogPage DirectlyClickableNoButtons(string title, List<string> order, Dictionary<string, object> data, bool discardFirstLeftClick)
        {
            DataDictionaryDialogPage page = NoButtons(title, order, data);
            page.DirectlyClickable = true;
            page.DiscardFirstLeftClick = discardFirstLeftClick;
            return page;
        }
    }
}
