/*
 * Code-behind for a user control that loads its XAML layout, then registers its textBoxIdent box
 * with a TextTracker whose MSBeforeChange is 100.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXMETRA;

namespace Dravonix.View
{
    /// <summary>
    /// Version for DARK, in main window
    /// </summary>
    public partial class DARKConfigNETWORKView : UserControl
    {
        public DARKConfigNETWORKView()
        {
            this.InitializeComponent();
            this.textTracker = new TextTracker();
            this.textTracker.MSBeforeChange = 100;
            // textBoxIdent is assigned during InitializeComponent, so the box can only be
            // registered after that call.
            this.textTracker.AddBox(this.textBoxIdent);
        }

        TextTracker textTracker;
    }
}
