using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6
{
    /// <summary>
    /// Lists the manifests found on a USB drive. Importing a configuration copies its files into
    /// place; importing an upgrade hands it to the state machine, which runs the upgrade sequence.
    /// </summary>
    public partial class ImportWindow : StaticLD6LCDWindow
    {
        public ImportWindow(List<Manifest> manifests)
        {
            InitializeComponent();
            manifestList.ItemsSource = manifests;
        }

        /// <summary>
        /// The manifest chosen, or null.
        /// </summary>
        public Manifest Manifest { get; private set; }

        private void manifestList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            importButton.IsEnabled = manifestList.SelectedItem != null;
        }

        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            Manifest = (Manifest)manifestList.SelectedItem;
            if (Manifest.ContentType == Manifest.ManifestContents.Upgrade)
            {
                StateMachine.LD6.Instance.UpgradeLD6Software(Manifest);
            }
            else
            {
                Manifest.ExtractFromManifest(Manifest);
            }
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
