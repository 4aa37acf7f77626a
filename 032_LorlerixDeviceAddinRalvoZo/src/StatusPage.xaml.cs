/*
 * Builds a scrolling set of status pages: the constructor loads the layout, attaches the scroller
 * to the device window's navigator and registers five info pages by XAML file name and title.
 */
namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : System.Windows.Controls.Page
    {
        public StatusPage()
        {
            this.InitializeComponent();
            // The navigator is attached before pages are added.
            this.scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            scroller.AddPage("Info1Page.xaml",  "Module Info");
            scroller.AddPage("Info2Page.xaml",  "SV Info");
            scroller.AddPage("Info3Page.xaml",  "Position Info", "Pos Info");
            scroller.AddPage("Info4Page.xaml",  "DOP Values");
        	scroller.AddPage("Info6Page.xaml", "Masks");
        }    	    	
    }
}
