/*
 * Hosts a frame that, once the page has loaded, navigates to the access code view given by a
 * relative URI.
 */
using System;
using System.Windows;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    public partial class AccessCodePage
    {
        public AccessCodePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            frame.Source = new Uri("ConfigPages\\ReadAccessCodePage.xaml", UriKind.Relative);
        }
    }
}
