/*
 * Shows the previous and the newly chosen service as friendly names in two labels. The view model
 * is taken from DataContext when the control loads, and each selection change refreshes its
 * settings before the labels are rewritten.
 */
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using System;

namespace Lorlerix.Device.Algorithms
{
    public partial class ServicesPageView : UserControl
    {
        /// <summary>
        /// Null until UserControl_Loaded runs, so both handlers depend on that event having fired
        /// first.
        /// </summary>
        private ServicesPageViewModel model;
        public ServicesPageView()
        {
            InitializeComponent();
        }

        private void ShowServiceSetup(String current, String selected)
        {
            currentLabel.Content = model.DisplayFriendlyName(current);
            selectedLabel.Content = model.DisplayFriendlyName(selected);
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            model = this.DataContext as ServicesPageViewModel;
            ShowServiceSetup(model.NMEASetup.OldSetup.ServiceName, model.NMEASetup.ServiceName);            
        }

        private void service_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Settings are fetched before the names are read so the labels show the new selection.
            model.GetNMEASettings();
            ShowServiceSetup(model.NMEASetup.OldSetup.ServiceName, model.NMEASetup.ServiceName);
        }
    }
}
