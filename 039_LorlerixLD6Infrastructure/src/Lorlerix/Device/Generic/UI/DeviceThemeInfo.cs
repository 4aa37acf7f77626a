/*
 * String constants naming two themes and three status levels, shared as one fixed set of keys.
 */
using System.Windows;

namespace Lorlerix.Device.Generic.UI
{
    public class ThemeNames
    {
        public const string DayTheme = "DayTheme";
        public const string NightTheme = "NightTheme";
    }

    public class StatusNames
    {
        public const string GoodStatus = "GoodStatus";
        public const string AverageStatus = "AverageStatus";
        public const string BadStatus = "BadStatus";
    }
}
