using System;
using System.Globalization;

namespace Lorlerix.API.Tools
{
    /// <summary>
    /// Text to value in the current culture. On success the value is written and true returned;
    /// otherwise the value keeps what the caller put in it.
    /// </summary>
    public static class StringTo
    {
        public static bool Int(string text, ref int value)
        {
            int result;
            if (text == null || !int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out result))
                return false;
            value = result;
            return true;
        }

        public static bool Double(string text, ref double value)
        {
            double result;
            if (text == null || !double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out result))
                return false;
            value = result;
            return true;
        }

        /// <summary>
        /// Accepts a member name in any case, or a number that is a defined member.
        /// </summary>
        public static bool Enumeration<T>(string text, ref T value) where T : struct
        {
            T result;
            if (text == null || !Enum.TryParse<T>(text.Trim(), true, out result) || !Enum.IsDefined(typeof(T), result))
                return false;
            value = result;
            return true;
        }
    }
}
