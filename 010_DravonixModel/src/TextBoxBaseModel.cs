/*
 * Holds the state of one text entry field as bindable properties: its text, an error flag, the
 * selection range, the caret position, and the focus and enabled flags. Each setter passes its
 * field by reference to a base-class update helper. The constructor calls Reset, so a new instance
 * starts with empty text, no selection, the caret at 0, unfocused and enabled.
 */
namespace Dravonix.Model
{
    public class TextBoxBaseModel : BaseViewModel
    {
        private string text;
        private bool hasError;
        /// <summary>
        /// No range is enforced on these; TextBoxModel.UpdateTextSelection writes -1 to both
        /// selection values when it clears a selection.
        /// </summary>
        private int selectionStart;
        private int selectionLength;
        private int caretIndex;
        private bool isFocused;
        private bool isEnabled;

        public TextBoxBaseModel()
        {
            Reset();
        }

        /// <summary>
        /// Writes the fields directly rather than through the properties, and only the constructor
        /// calls it.
        /// </summary>
        private void Reset()
        {
            text = "";
            hasError = false;
            selectionStart = 0;
            selectionLength = 0;
            caretIndex = 0;
            isFocused = false;
            isEnabled = true;
        }

        public string Text
        {
            get { return text; }
            set { UpdateString(ref text, value); }
        }

        public bool HasError
        {
            get { return hasError; }
            set { UpdateStruct(ref hasError, value); }
        }

        public int SelectionStart
        {
            get { return selectionStart; }
            set { UpdateStruct(ref selectionStart, value); }
        }

        public int SelectionLength
        {
            get { return selectionLength; }
            set { UpdateStruct(ref selectionLength, value); }
        }

        public int CaretIndex
        {
            get { return caretIndex; }
            set { UpdateStruct(ref caretIndex, value); }
        }

        public bool IsFocused
        {
            get { return isFocused; }
            set { UpdateStruct(ref isFocused, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { UpdateStruct(ref isEnabled, value); }
        }
    }
}
