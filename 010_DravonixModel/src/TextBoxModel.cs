namespace Dravonix.Model
{
    using System;

    public class TextBoxModel : TextBoxBaseModel
    {
        public TextBoxModel() : base()
        {
        }

        public void SetFocus()
        {
            IsFocused = true;
        }

        /// <summary>
        /// CaretIndex is saved before the selection reset and written back afterwards, so the new
        /// selection is worked out from the original caret. With caret 3, false gives start 4 and
        /// length 0; true gives start 2 and length 1.
        /// </summary>
        public void UpdateTextSelection(bool selectCurrentChar)
        {
            // Store the current caret position so we can restore it later.
            int temp = CaretIndex;

            // Reset the selection.
            SelectionStart = -1;
            SelectionLength = -1;

            // Restore the caret position.
            CaretIndex = temp;

            // If the text is empty, select the empty text.
            if (String.IsNullOrEmpty(Text))
            {
                // Null or empty text always gets start 0 and length 1, whatever selectCurrentChar
                // says.
                SelectionStart = 0;
                SelectionLength = 1;

                // Do not process any more since we have already done what we want to do.
                return;
            }

            if (selectCurrentChar == false)
            {
                // Make the focus the next character.
                SelectionStart = CaretIndex + 1;
                SelectionLength = 0;
            }
            else
            {
                SelectionStart = CaretIndex - 1;
                SelectionLength = 1;
            }
        }

        /// <summary>
        /// Returns true only for text that parses and lies between min and max inclusive. Empty
        /// text returns false without flagging an error. An out-of-range number still comes back in
        /// value: with 0 to 100, "100.5" gives false, HasError and 100.5. Parsing follows the
        /// current culture.
        /// </summary>
        public static bool ValidateTextBoxNumeric(TextBoxModel box, double min, double max, out double value)
        {
            value = 0.0d;

            if (String.IsNullOrEmpty(box.Text))
            {
                box.HasError = false;
                return false;
            }
            else if (double.TryParse(box.Text, out value))
            {
                if (value < min)
                {
                    box.HasError = true;
                    return false;
                }
                else if (value > max)
                {
                    box.HasError = true;
                    return false;
                }
            }
            else
            {
                box.HasError = true;
                return false;
            }

            box.HasError = false;

            return true;
        }
    }
}
