using System;

using Lorlerix.API;
using System.Windows;

using IXMETRA;

namespace Lorlerix.LD6
{
    /// <summary>
    /// Cycles through App.AvailableThemes by replacing the whole Application resource dictionary.
    /// </summary>
    public sealed class ThemeController
    {
        /// <summary>
        /// Starts at -1 so the first loadTheme selects theme 0.
        /// </summary>
        private static int currentThemeIndex = -1; 
        private static ThemeController instance = new ThemeController();

        private ThemeController() { }

        public static ThemeController Instance
        {
            get
            {
                return instance;
            }
        }

        public static int CurrentThemeIndex
        {
            get
            {
                return currentThemeIndex;
            }
            set
            {
                currentThemeIndex = value;
            }
        }

        public void loadTheme()
        {
            //load the app to get a reference to the App.xaml.cs
            Lorlerix.LD6.App app = ((Lorlerix.LD6.App)Application.Current);

            //increase the theme to the next avaiable and check if we are at the -correct- end of the list
            currentThemeIndex = currentThemeIndex + 1;
            // Past the end it wraps to 0: with 3 themes, the index runs 0, 1, 2, 0. An empty list
            // throws on the index.
            if (currentThemeIndex > app.AvailableThemes.Count -1)
            {
                //if we are at the (-correct-) end of the list, make it load the first theme 
                currentThemeIndex = 0;
                Application.Current.Resources = app.AvailableThemes[currentThemeIndex];
            }
            else
            {
                //else, just load the next theme
                Application.Current.Resources = app.AvailableThemes[currentThemeIndex];
            }

            // Subscribers are told after the resources have been swapped, so they see the new
            // brushes.
            if (ThemeChanged != null)
            {
                ThemeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ThemeChanged;
    }
}
