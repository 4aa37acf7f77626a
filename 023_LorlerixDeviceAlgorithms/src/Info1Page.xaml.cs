using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.AddInViews;
using System.ComponentModel;
using Lorlerix.Device.Algorithms;
using Lorlerix.Utils;
using Lorlerix.API.Logging;
using System.Runtime.CompilerServices;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for Info1Page.xaml
    /// </summary>
    public partial class Info1Page : Page, INotifyPropertyChanged
    {
        private Algorithms algorithms;

        public Info1Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeComponent();
                // Check that this page has called from the active window.
                DeviceWindow AlgorithmsNodeWindow = (DeviceWindow)Window.GetWindow(this);
                // Get the singleton device.
                algorithms = Algorithms.Instance;

                // Set data context
                DataContainer.DataContext = algorithms;
                // Assigning through the properties rather than the fields is what raises
                // PropertyChanged for the bound display.
                LorlerixAddinVersion = ((DeviceAddInView)AddInUI.Instance).LorlerixAddinVersion;
                LorlerixControllerVersion = ((DeviceAddInView)AddInUI.Instance).LorlerixControllerVersion;
            }
            catch (Exception eg)
            {
                EventReport ev = new EventReport("Caught Exception", EventType.Critical, "Algorithms", eg.ToString());
                // A failure here leaves both versions at 0.0.0.0.
                EventLogger.TheEventLog.Add(ev);
            }
        }

        Version controllerVersion = new Version(0, 0, 0, 0);
        public Version LorlerixControllerVersion
        {
            get { return controllerVersion; }
            set { controllerVersion = value; RaisePropertyChanged("LorlerixControllerVersion"); }
        }

        Version addinVersion = new Version(0, 0, 0, 0);
        public Version LorlerixAddinVersion
        {
            get { return addinVersion; }
            set { addinVersion = value; RaisePropertyChanged("LorlerixAddinVersion"); }
        }

        protected void OnVersionTick()
        {
        }

        public void OnVersionTick(object sender, EventArgs args)
        {
            OnVersionTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches OnVersionTick from the UI timer when the page leaves the visual tree.
            IXMETRA.Timer.UI.Remove(this.OnVersionTick);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(String propertyName)
        {
            // With no subscribers nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
