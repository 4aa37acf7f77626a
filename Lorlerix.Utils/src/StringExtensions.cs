using System;

namespace Lorlerix.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Puts each word of the text on its own line, e.g. "GNSS 112T" becomes "GNSS" and "112T".
        /// </summary>
        public static string ToMultiLine(this string text)
        {
            if (text == null)
                return "";
            return string.Join(Environment.NewLine, text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
