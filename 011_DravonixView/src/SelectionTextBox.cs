using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{    
    /// <summary>
    ///  A derived class from TextBox that exposes CaretIndex, 
    ///  <see cref="TextBox.SelectionStart"/> &amp; <see cref="TextBox.SelectionLength"/> as DependencyProperties to bind to  
    /// </summary>
    public class SelectionTextBox : TextBox
    {        
        /// <summary>
        /// Set just before this control writes a user-made selection change into a bindable
        /// property. The matching changed callback then skips pushing the value back into TextBox
        /// and clears the flag instead.
        /// </summary>
        bool hasUpdatedFromUser;

        public SelectionTextBox()
        {
            // Carries caret and selection changes made by the user out to the bindable properties.
            SelectionChanged += OnSelectionChanged;
        }

        #region CaretIndex
       
        /// <summary>
        /// The registered name matches the wrapper property so bindings and XAML resolve it.
        /// </summary>
        public static readonly DependencyProperty CaretIndexDP = DependencyProperty.Register("BindableCaretIndex", typeof(int), typeof(SelectionTextBox), new PropertyMetadata(OnCaretIndexDPChanged));

        // property wrapper to make usage similar to UIElement's native properties
        public int BindableCaretIndex
        {
            get { return (int)GetValue(CaretIndexDP); }
            set { SetValue(CaretIndexDP, value); }
        }

        /// <summary>
        /// call back invoked on change of the dependency property
        /// i.e caused by databinding or any assignment but not caused by a user input which in turn updates the dependency
        /// property value
        /// </summary>       
        private static void OnCaretIndexDPChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var NTextBox = obj as SelectionTextBox;
            if (!NTextBox.hasUpdatedFromUser)
            {
                int newCaretIndex = (int)args.NewValue;
                NTextBox.CaretIndex = newCaretIndex;
            }
            else
            {
                // The value came from the user's own selection change and TextBox already holds
                // it, so only the flag is reset.
                NTextBox.hasUpdatedFromUser = false;
            }
        }
        #endregion        

        #region SelectionStart
        public static readonly DependencyProperty SelectionStartDP = DependencyProperty.Register("BindableSelectionStart", typeof(int), typeof(SelectionTextBox), new PropertyMetadata(OnSelectionStartDPChanged));


        // property wrapper to make usage similar to UIElement's native properties
        public int BindableSelectionStart
        {
            get { return (int)GetValue(SelectionStartDP); }
            set { SetValue(SelectionStartDP, value); }
        }

        private static void OnSelectionStartDPChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var NTextBox = obj as SelectionTextBox;
            if (!NTextBox.hasUpdatedFromUser)
            {
                int selectionStart = (int)args.NewValue;
                // A negative bound value becomes 0, since TextBox rejects a negative selection
                // start.
                if (selectionStart < 0)
                    NTextBox.SelectionStart = 0;
                else
                    NTextBox.SelectionStart = selectionStart;
            }
            else
            {
                NTextBox.hasUpdatedFromUser = false;
            }
        }
        #endregion

        #region SelectionLength
        public static readonly DependencyProperty SelectionLengthDP = DependencyProperty.Register("BindableSelectionLength", typeof(int), typeof(SelectionTextBox), new PropertyMetadata(OnSelectionLengthDPChanged));
        
        // property wrapper to make usage similar to UIElement's native properties
        public int BindableSelectionLength
        {
            get { return (int)GetValue(SelectionLengthDP); }
            set { SetValue(SelectionLengthDP, value); }
        }

        private static void OnSelectionLengthDPChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var NTextBox = obj as SelectionTextBox;
            if (!NTextBox.hasUpdatedFromUser)
            {
                int selectionLength = (int)args.NewValue;
                // A negative bound length is stored as 0 rather than passed to TextBox, which
                // rejects it.
                if (selectionLength <0)
                    NTextBox.SelectionLength = 0;
                else
                    NTextBox.SelectionLength = selectionLength;
            }
            else
            {
                NTextBox.hasUpdatedFromUser = false;
            }
        }
        #endregion        

        /// <summary>
        /// Each write is guarded by a comparison because a dependency property callback runs only
        /// when the value actually changes. Setting the flag for an unchanged value would leave it
        /// set, and the next bound update would be ignored.
        /// </summary>
        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // fire only if changed properties are different from dependency props
            if (BindableCaretIndex != CaretIndex)
            {
                hasUpdatedFromUser = true;
                BindableCaretIndex = CaretIndex;
            }
            if (BindableSelectionStart != SelectionStart)
            {
                hasUpdatedFromUser = true;
                BindableSelectionStart = SelectionStart;
            }
            if (BindableSelectionLength != SelectionLength)
            {
                hasUpdatedFromUser = true;
                BindableSelectionLength = SelectionLength;
            }
        }
    }
}
