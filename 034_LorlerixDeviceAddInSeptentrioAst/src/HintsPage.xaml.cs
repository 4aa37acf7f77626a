/*
 * Code-behind for a page that only loads its XAML; AddPages runs after InitializeComponent but has
 * an empty body.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for HintsPage.xaml
    /// </summary>
    public partial class HintsPage : Page
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HintsPage()
        {
            InitializeComponent();
            AddPages(); 
        }  

        #region private functions

        private void AddPages()
        {           
        }

        #endregion
       
    }
}
