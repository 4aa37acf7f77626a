/*
 * A modal WPF window that stands in for the standard message box. A static Show call builds the
 * window from its XAML and copies into it the text, caption, owner, button set and default choice,
 * then blocks in ShowDialog. The constructor must run first: InitializeComponent loads the markup,
 * and the markup's Connect calls fill the button and text fields that the property setters then
 * use. A button click stores its choice in MessageBoxResult, which sets DialogResult and so closes
 * the dialog. Show then turns a false dialog outcome into Cancel and otherwise returns the stored
 * choice.
 */
namespace Lorlerix.Device.Generic.UI {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// LD6LCDCustomMessageBox
    /// </summary>
    public class LD6LCDCustomMessageBox : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Backing value of MessageBoxResult; it stays None until a click handler sets it.
        /// </summary>
        private System.Windows.MessageBoxResult _result;
        
        /// <summary>
        /// Close button looked up in the window template during Loaded; it stays null if the
        /// template has no element of that name.
        /// </summary>
        private System.Windows.Controls.Button _close;
        
        /// <summary>
        /// Delegate list behind PropertyChanged, changed only inside the locked accessors.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
        
        /// <summary>
        /// The button fields are assigned by Connect while the markup loads, so they are null until
        /// InitializeComponent has run.
        /// </summary>
        internal System.Windows.Controls.Button _ok;
        
        internal System.Windows.Controls.Button _yes;
        
        internal System.Windows.Controls.Button _no;
        
        internal System.Windows.Controls.Button _cancel;
        
        internal System.Windows.Controls.Image _image;
        
        /// <summary>
        /// Shows the message text; the Message setter writes into it directly.
        /// </summary>
        internal System.Windows.Controls.TextBlock MessageOutput;
        
        /// <summary>
        /// Set on the first InitializeComponent call so the markup loads only once per instance.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// The registered default is None, which matches no case in the DefaultResult setter, so no
        /// button becomes default unless a caller picks one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DefaultResultProperty = System.Windows.DependencyProperty.Register("DefaultResult", typeof(System.Windows.MessageBoxResult), typeof(LD6LCDCustomMessageBox), new System.Windows.UIPropertyMetadata(System.Windows.MessageBoxResult.None));
        
        public static readonly System.Windows.DependencyProperty MessageProperty = System.Windows.DependencyProperty.Register("Message", typeof(string), typeof(LD6LCDCustomMessageBox), new System.Windows.UIPropertyMetadata(string.Empty));
        
        /// <summary>
        /// The registered default of OK runs no setter, so button visibility changes only when the
        /// MessageBoxButton setter is called.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MessageBoxButtonProperty = System.Windows.DependencyProperty.Register("MessageBoxButton", typeof(System.Windows.MessageBoxButton), typeof(LD6LCDCustomMessageBox), new System.Windows.UIPropertyMetadata(System.Windows.MessageBoxButton.OK));
        
        public static readonly System.Windows.DependencyProperty MessageBoxImageProperty = System.Windows.DependencyProperty.Register("MessageBoxImage", typeof(System.Windows.MessageBoxImage), typeof(LD6LCDCustomMessageBox), new System.Windows.UIPropertyMetadata(System.Windows.MessageBoxImage.None));

        /// <summary>
        /// Initializes the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <returns>Nothing.</returns>
        public LD6LCDCustomMessageBox() {
            // Must run before any setter below, because those setters use fields that Connect
            // fills during this call.
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Alias for the window Title, so the caption appears in the title bar.
        /// </summary>
        public string Caption {
            get {
                return this.Title;
            }
            set {
                this.Title = value;
            }
        }
        
        public System.Windows.MessageBoxResult MessageBoxResult {
            get {
                return this._result;
            }
            // Private, so only the click handlers set it. Setting DialogResult on a window shown
            // with ShowDialog closes it, so each click ends the modal loop. Cancel maps to false
            // and every other result, No included, maps to true. Example: clicking No stores No
            // and sets DialogResult to true, and Show returns No.
            private set {
                this._result = value;
                if ((System.Windows.MessageBoxResult.Cancel == this._result)) {
                    this.DialogResult = new System.Nullable<bool>(false);
                }
                else {
                    this.DialogResult = new System.Nullable<bool>(true);
                }
            }
        }
        
        public System.Windows.MessageBoxResult DefaultResult {
            get {
                return ((System.Windows.MessageBoxResult)(this.GetValue(DefaultResultProperty)));
            }
            // The button side effects run only through this CLR setter; SetValue or a binding
            // changes the stored value but not IsDefault. IsDefault makes a button answer the
            // Enter key. None matches no case and leaves every button unchanged, and a second call
            // does not clear IsDefault on a button chosen earlier.
            set {
                this.SetValue(DefaultResultProperty, value);
                System.Windows.MessageBoxResult result = value;
                switch (result) {
                    case System.Windows.MessageBoxResult.Cancel:
                        this._cancel.IsDefault = true;
                        break;
                    case System.Windows.MessageBoxResult.No:
                        this._no.IsDefault = true;
                        break;
                    case System.Windows.MessageBoxResult.OK:
                        this._ok.IsDefault = true;
                        break;
                    case System.Windows.MessageBoxResult.Yes:
                        this._yes.IsDefault = true;
                        break;
                }
            }
        }
        
        public string Message {
            get {
                return ((string)(this.GetValue(MessageProperty)));
            }
            // Stores the value, copies it into MessageOutput for display, then notifies listeners;
            // a plain SetValue would skip the display update.
            set {
                this.SetValue(MessageProperty, value);
                this.MessageOutput.Text = value;
                this.RaisePropertyChanged("Message");
            }
        }
        
        public System.Windows.MessageBoxButton MessageBoxButton {
            get {
                return ((System.Windows.MessageBoxButton)(this.GetValue(MessageBoxButtonProperty)));
            }
            set {
                // Only makes buttons visible and never hides one, so any button not named by the
                // case keeps the visibility the markup gave it. Example: YesNo shows _yes and _no
                // and leaves _ok and _cancel as loaded. As with DefaultResult, this runs only
                // through the CLR setter.
                this.SetValue(MessageBoxButtonProperty, value);
                System.Windows.MessageBoxButton button = value;
                switch (button) {
                    case System.Windows.MessageBoxButton.OK:
                        this._ok.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case System.Windows.MessageBoxButton.OKCancel:
                        this._ok.Visibility = System.Windows.Visibility.Visible;
                        this._cancel.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case System.Windows.MessageBoxButton.YesNo:
                        this._yes.Visibility = System.Windows.Visibility.Visible;
                        this._no.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case System.Windows.MessageBoxButton.YesNoCancel:
                        this._yes.Visibility = System.Windows.Visibility.Visible;
                        this._no.Visibility = System.Windows.Visibility.Visible;
                        this._cancel.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
            }
        }
        
        public System.Windows.MessageBoxImage MessageBoxImage {
            get {
                return ((System.Windows.MessageBoxImage)(this.GetValue(MessageBoxImageProperty)));
            }
            set {
                this.SetValue(MessageBoxImageProperty, value);
            }
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="messageBoxText">Message box text.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(string messageBoxText) {
            // Each shorter overload forwards to the six-argument Show and fills the missing
            // arguments with a null owner, an empty caption, the OK button, no image and no
            // default result.
            return LD6LCDCustomMessageBox.Show(null, messageBoxText, string.Empty, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(string messageBoxText, string caption) {
            return LD6LCDCustomMessageBox.Show(null, messageBoxText, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="messageBoxText">Message box text.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string messageBoxText) {
            return LD6LCDCustomMessageBox.Show(owner, messageBoxText, string.Empty, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <param name="button">Button.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(string messageBoxText, string caption, System.Windows.MessageBoxButton button) {
            return LD6LCDCustomMessageBox.Show(null, messageBoxText, caption, button, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption) {
            return LD6LCDCustomMessageBox.Show(owner, messageBoxText, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <param name="button">Button.</param>
        /// <param name="icon">Icon.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(string messageBoxText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon) {
            return LD6LCDCustomMessageBox.Show(null, messageBoxText, caption, button, icon, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <param name="button">Button.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption, System.Windows.MessageBoxButton button) {
            return LD6LCDCustomMessageBox.Show(owner, messageBoxText, caption, button, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <param name="button">Button.</param>
        /// <param name="image">Image.</param>
        /// <param name="defaultResult">Default result.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(string messageBoxText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image, System.Windows.MessageBoxResult defaultResult) {
            return LD6LCDCustomMessageBox.Show(null, messageBoxText, caption, button, image, defaultResult);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <param name="button">Button.</param>
        /// <param name="icon">Icon.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon) {
            return LD6LCDCustomMessageBox.Show(owner, messageBoxText, caption, button, icon, System.Windows.MessageBoxResult.None);
        }
        
        /// <summary>
        /// Shows the LD6LCDCustomMessageBox class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="messageBoxText">Message box text.</param>
        /// <param name="caption">Caption.</param>
        /// <param name="button">Button.</param>
        /// <param name="icon">Icon.</param>
        /// <param name="defaultResult">Default result.</param>
        /// <returns>Message box result.</returns>
        public static System.Windows.MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxResult defaultResult) {
            // Construction loads the markup, so the fields that the setters below use already
            // exist.
            LD6LCDCustomMessageBox mb = new LD6LCDCustomMessageBox();
            mb.Caption = caption;
            // Applied before MessageBoxButton; IsDefault can be set on a button whether or not it
            // is visible yet.
            mb.DefaultResult = defaultResult;
            // A null owner leaves the dialog without an owner window.
            mb.Owner = owner;
            mb.Message = messageBoxText;
            mb.MessageBoxButton = button;
            mb.MessageBoxImage = icon;
            // Blocks until a click handler sets DialogResult or the window is closed some other
            // way.
            System.Nullable<bool> showDialogResult = mb.ShowDialog();
            // True only for a definite false: a Cancel click, or closing the window without any
            // button, for which WPF's ShowDialog also returns false. Both cases report Cancel, so
            // closing the window counts as cancelling.
            if (((showDialogResult.GetValueOrDefault() == false) 
                        && showDialogResult.HasValue)) {
                return MessageBoxResult.Cancel;
            }
            // Reached after a non-Cancel button set DialogResult to true, so this holds the
            // clicked OK, Yes or No.
            return mb.MessageBoxResult;
        }
        
        /// <summary>
        /// cancel Click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Cancel sets DialogResult to false; Show then reports Cancel through its false-result
            // branch.
            this.MessageBoxResult = MessageBoxResult.Cancel;
        }
        
        /// <summary>
        /// no Click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void no_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.MessageBoxResult = MessageBoxResult.No;
        }
        
        /// <summary>
        /// ok Click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void ok_Click(object sender, System.Windows.RoutedEventArgs e) {
            // As with Yes and No, a non-Cancel result sets DialogResult to true, and Show returns
            // this stored value.
            this.MessageBoxResult = MessageBoxResult.OK;
        }
        
        /// <summary>
        /// this Loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void this_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // FindName searches the window's control template, so PART_Close exists only if the
            // applied template defines it; the lookup waits for Loaded because the template has
            // been applied by then.
            this._close = ((System.Windows.Controls.Button)(this.Template.FindName("PART_Close", this)));
            // When the Cancel button is not visible, as with OK or YesNo, the close button is set
            // not to answer the Escape key, so Escape cannot dismiss a dialog that offers no
            // cancel choice.
            if (((this._close != null) 
                        && (this._cancel.IsVisible != true))) {
                this._close.IsCancel = false;
            }
        }
        
        /// <summary>
        /// yes Click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void yes_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.MessageBoxResult = MessageBoxResult.Yes;
        }
        
        /// <summary>
        /// Add and remove lock the instance so that concurrent subscriptions do not lose handlers.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.propertyChangedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.propertyChangedHandler -= value;
            }
        }
        
        /// <summary>
        /// Raise property changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        private void RaisePropertyChanged(string propertyName) {
            // Skips raising when nothing has subscribed.
            if ((null != this.propertyChangedHandler)) {
                this.propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Only the first call loads the markup. LoadComponent parses the resource and calls
        /// Connect for each element that the markup wires to this class.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Lorlerix.Device.Generic.UI;component/controls/ld6lcd/ld6lcdcustommessagebox.xam" +
                    "l", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Each id names one element of the markup. Id 1 is the window itself, whose Loaded
            // event starts the close-button check. Ids 2 to 5 are the four buttons, each bound to
            // the handler that records its result. Ids 6 and 7 are the image and the message text.
            switch (connectionId) {
            case 1:
                ((Lorlerix.Device.Generic.UI.LD6LCDCustomMessageBox)(target)).Loaded += new System.Windows.RoutedEventHandler(this.this_Loaded);
                return;
            case 2:
                this._ok = ((System.Windows.Controls.Button)(target));
                this._ok.Click += new System.Windows.RoutedEventHandler(this.ok_Click);
                return;
            case 3:
                this._yes = ((System.Windows.Controls.Button)(target));
                this._yes.Click += new System.Windows.RoutedEventHandler(this.yes_Click);
                return;
            case 4:
                this._no = ((System.Windows.Controls.Button)(target));
                this._no.Click += new System.Windows.RoutedEventHandler(this.no_Click);
                return;
            case 5:
                this._cancel = ((System.Windows.Controls.Button)(target));
                this._cancel.Click += new System.Windows.RoutedEventHandler(this.cancel_Click);
                return;
            case 6:
                this._image = ((System.Windows.Controls.Image)(target));
                return;
            case 7:
                this.MessageOutput = ((System.Windows.Controls.TextBlock)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}
