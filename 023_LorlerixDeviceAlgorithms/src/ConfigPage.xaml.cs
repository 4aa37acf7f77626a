/*
 * Builds the configuration page scroller from three fixed reading pages plus a PPP service
 * selection page. That last page appears only while the Algorithms singleton reports a known PPP
 * service. The page is rebuilt whenever the singleton raises a PPPService change, until this page
 * unloads.
 */
using System.ComponentModel;
using Lorlerix.API;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
   /// <summary>
   /// Interaction logic for ConfigPage.xaml
   /// </summary>
   public partial class ConfigPage
   {
      public ConfigPage()
      {
         InitializeComponent();
         scroller.NavBar = DeviceWindow.Navigator;
         AddPages();
         Algorithms.Instance.PropertyChanged += Instance_PropertyChanged;
      }

      void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "PPPService")
            UpdatePPPServicePage();
      }

      private void AddPages()
      {
         scroller.AddPage("ReadElevMaskPage.xaml", "Elevation Mask", "Elev\nMask");
         scroller.AddPage("ReadDOPMaskPage.xaml", "DOP Masks");
         scroller.AddPage("ReadCorrectionInputPage.xaml", "Correction Input", "Corr.\nInput");
         UpdatePPPServicePage();
      }

      private void UpdatePPPServicePage()
      {
         // Removing before adding keeps at most one copy of the page. Repeated PPPService changes
         // therefore never stack duplicates, and a change back to Unknown hides the page.
         scroller.RemovePage("ConfigPages/SetPPPUsage.xaml");
         if (Algorithms.Instance.PPPService != PositionService.Unknown)
            scroller.AddPage("ConfigPages/SetPPPUsage.xaml", "Select PPP Service", "PPP\nService");
      }

      private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
      {
         Algorithms.Instance.PropertyChanged -= Instance_PropertyChanged;
      }
   }
}
