/*
 * WPF user control that loads its XAML layout, then registers its textBoxHost element with a
 * TextTracker whose MSBeforeChange is set to 100.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using IXMETRA;

namespace Dravonix.View
{
    public partial class DARKNetworkIMU : UserControl
    {
        #region Properties

        TextTracker textTracker;

        #endregion Properties

        #region Constructors

        public DARKNetworkIMU()
        {
            InitializeComponent();
            textTracker = new TextTracker();
            textTracker.MSBeforeChange = 100;
            // InitializeComponent assigns textBoxHost, so this registration must stay after that
            // call.
            textTracker.AddBox(textBoxHost);
        }

        #endregion Constructors
    }
}
