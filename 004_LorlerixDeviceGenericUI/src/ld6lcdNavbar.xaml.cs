/*
 * Navigation bar that binds NavGrid to the Navigation object it is given. Its home button closes
 * every open window of the application except one whose type is Lorlerix.LD6.MainWindow.
 */
namespace Lorlerix.Device.Generic.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using Lorlerix.LD6.Infrastructure;

    /// <summary>
    /// Interaction logic for LD6LCDNavBar.xaml
    /// </summary>
    public partial class LD6LCDNavBar : UserControl
    {
        private Navigation nav;

        public LD6LCDNavBar()
        {
            this.InitializeComponent();
        }

        public Navigation Navigation
        {
            get { return this.nav; }
            set
            {
                this.nav = value;
                // Setting DataContext makes the XAML bindings under NavGrid read from the new
                // Navigation object.
                NavGrid.DataContext = nav;
            }
        }


        private void Home_Click(object sender, RoutedEventArgs e)
        {
    
            int i;
            WindowCollection wincol = Application.Current.Windows;
            for (i = 0; i < wincol.Count; i++)
            {
                Window win = System.Windows.Window.GetWindow(wincol[i]);
                // The match is on the full type name as a string, so a window of any other type,
                // including a subclass, is closed.
                if(win.GetType().ToString() != "Lorlerix.LD6.MainWindow")
                {
                    System.Windows.Window.GetWindow(wincol[i]).Close();
                }
			}
        }
    }
}
