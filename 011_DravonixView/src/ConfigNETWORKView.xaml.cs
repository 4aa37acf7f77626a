/*
 * Code-behind for the ConfigNETWORKView user control: after building its XAML, it sets a
 * TextTracker's MSBeforeChange to 100 and registers the textBoxIdent box with it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IXMETRA;
using Dravonix.Model;
using Dravonix.Work;

namespace Dravonix.View
{
    public partial class ConfigNETWORKView : UserControl
    {
        // Private
        TextTracker textTracker;
        public ConfigNETWORKView()
        {
            // Named elements such as textBoxIdent are only assigned here, so this call has to come
            // before AddBox below.
            InitializeComponent();
            // Setup general tracking text changes
            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100;
            textTracker.AddBox(textBoxIdent);
        }
    }
}
