/*
 * Declares a TextBox subclass that, as written, adds nothing to TextBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{
    public class TextBoxNumeric : TextBox
    {
        public TextBoxNumeric()
        {
        }
    }
}
