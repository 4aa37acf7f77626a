using System;
using System.Collections.Generic;
using System.Windows;

namespace Lorlerix.LD6
{
    /// <summary>
    /// The WPF application: holds the day and night themes ThemeController cycles through, and
    /// shows the main window.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            AvailableThemes = new List<ResourceDictionary>();
            AvailableThemes.Add(LoadTheme("Themes/DayTheme.xaml"));
            AvailableThemes.Add(LoadTheme("Themes/NightTheme.xaml"));
        }

        /// <summary>
        /// Day theme first, then night.
        /// </summary>
        public List<ResourceDictionary> AvailableThemes { get; private set; }

        private static ResourceDictionary LoadTheme(string path)
        {
            return new ResourceDictionary { Source = new Uri("/Lorlerix.LD6;component/" + path, UriKind.Relative) };
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow window = new MainWindow();
            this.MainWindow = window;
            window.Show();
        }
    }
}
