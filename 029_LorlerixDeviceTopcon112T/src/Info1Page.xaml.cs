/*
 * Shows module information for the shared Topcon112T instance and asks the device for its firmware
 * version once per second on the UI timer. The constructor binds the page to itself, hands the
 * instance to the moduleInfo control and registers the tick. Page_Unloaded removes the tick again,
 * and Page_Loaded does nothing. Each tick only triggers the query, and any failure goes to the
 * event log instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using IXMETRA;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for Info1Page.xaml
    /// </summary>
    public partial class Info1 : Page, INotifyPropertyChanged
    {
        public Info1()
        {
            InitializeComponent();
            DataContext = this;
            moduleInfo.ModuleInfo = Topcon112T.Instance;
            // The TimeSpan is 10,000,000 ticks of 100 ns, which is one second.
            Timer.UI.FireEvery(new TimeSpan(10000000), OnVersionTick);
        }
        #region Update Methods

        protected void OnVersionTick()
        {
            try
            {
                    Topcon112T.Instance.GetFirmwareVersion();
            }
            catch (Exception e)
            {
                // Logging the exception here keeps a failed firmware query from escaping the timer
                // callback.
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }
    
        #endregion

        #region CallBacks/Event Handlers
        public void OnVersionTick(object sender, EventArgs args)
        {
            OnVersionTick();
        }
        #endregion

        #region Page Event Handlers
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.Remove(OnVersionTick);
        }
        #endregion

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
