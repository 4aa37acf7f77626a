/*
 * Shows a title and a message in a window with a button that closes it. The constructors differ
 * only in which text is supplied; any text not supplied is left empty.
 */
using System.Windows;
using System.Windows.Controls;

using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Generic.UI
{
    public partial class MessagePage : StaticLD6LCDWindow
    {
        public MessagePage()
        {
            InitializeComponent();
            title.Content = "";
            message.Text = "";
        }
        public MessagePage(string msg)
        {
            InitializeComponent();
            title.Content = "";
            message.Text = msg;
        }
        public MessagePage(string ttl, string msg)
        {
            InitializeComponent();
            title.Content = ttl;
            message.Text = msg;
        }


        /// <summary>
        /// Closes the window that contains this element, without recording any result.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Window w = Window.GetWindow(this);
            w.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
