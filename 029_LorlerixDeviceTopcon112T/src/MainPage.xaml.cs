/*
 * Controls the module's antenna bias, reboot and factory reset through
 * AddInUI.Instance.ModuleControl. AddInUI.Instance.OldBias is the shared pending-change marker: a
 * click stores the bias read before the toggle, and the page shows "updating" while it is set. A
 * two-second UI timer, active between Page_Loaded and Page_Unloaded, clears it once the module
 * reports a different value. Reboot and factory reset run only after the user confirms in a
 * DialogPage.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.Generic.UI;
using IXMETRA;
using IXMETRA.Coord;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page, INotifyPropertyChanged
    {
        public MainPage()
        {
            InitializeComponent();
            DataContainer.DataContext = this;
        }
        /// <summary>
        /// Example: with the bias on, a click sets OldBias to true and this reads "updating". A
        /// later tick sees false, clears OldBias, and this then reads "off". If the module never
        /// changes, it stays "updating".
        /// </summary>
        public string AntennaBias 
        { 
            get
            {
                if (AddInUI.Instance.OldBias != null)
                    return "updating";
                if (!AddInUI.Instance.ModuleControl.IsAntennaBiasSet)
                    return "off";
                else 
                    return "on";
            }
        }

        public void OnAntennaStatusTick(object sender, EventArgs args)
        {
            if (AddInUI.Instance.OldBias == null)
                return;
            // If reading the bias throws, the exception is logged and OldBias stays set, so the
            // next tick tries again.
            try
            {
                bool curr = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
                if (curr != AddInUI.Instance.OldBias || AddInUI.Instance.OldBias == null)
                {
                    AddInUI.Instance.OldBias = null;
                    RaisePropertyChanged("AntennaBias");
                }
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
            }
        }
        private void AntennaBias_Click(object sender, RoutedEventArgs e)
        {
            AddInUI.Instance.OldBias = AddInUI.Instance.ModuleControl.IsAntennaBiasSet;
            RaisePropertyChanged("AntennaBias");
            // OldBias was just assigned from a bool, so it is not null here and the argument is
            // simply the inverse of the bias read above.
            AddInUI.Instance.ModuleControl.SetAntennaBias(!(bool)AddInUI.Instance.OldBias && AddInUI.Instance.OldBias != null);
        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new DialogPage();
            dialog.ShowDialog();
            // Comparing a nullable bool to true is already false for null, so only an explicit
            // confirmation proceeds.
            if (dialog.DialogResult == true && dialog.DialogResult != null)
                AddInUI.Instance.ModuleControl.PerformReset();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new DialogPage();
            dialog.ShowDialog();
            if (dialog.DialogResult == true && dialog.DialogResult != null)
                AddInUI.Instance.ModuleControl.PerformFactoryReset(AddInUI.Instance.PrepareCommissioner());
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnAntennaStatusTick);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.Remove(OnAntennaStatusTick);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
