/*
 * Shows the current beam from the SeptentrioLBR1 singleton and lets the user open a beam editor.
 * Loading starts the controller's channel monitor, subscribes to channel and access changes, and
 * starts a one-second UI timer that colours the beam label by device state. Unloading undoes each
 * of these. A warning overlay covers the page whenever access is not enabled.
 */
using System;
using System.Windows;
using Lorlerix.API;
using System.Threading;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using static IXMETRA.Timer;
using System.Collections.Generic;
using System.Linq;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    public partial class ReadBeamPage
    {
        /// <summary>
        /// Controller taken once per page instance; all monitor starts, stops and subscriptions on
        /// this page go through it.
        /// </summary>
        IDemodulator lbr1 = SeptentrioLBR1.Instance.Controller;

        public ReadBeamPage()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Initialize
                InitializeComponent();
                // Paired with StopChannelMonitors on unload.
                lbr1.StartChannelMonitor(0);

                lbr1.ChannelChanged += lbr1_ChannelChanged;
                lbr1.AccessEnabledChanged += lbr1_AccessEnabledChanged;

                IXMETRA.Timer.UI.FireEvery(new TimeSpan(0, 0, 1), OnStatusTick);

                // Bindings target the singleton, which is why lbr1_ChannelChanged raises BeamName
                // and BeamListPopulated on it rather than on this page.
                DataContainer.DataContext = SeptentrioLBR1.Instance;
                // Called once here so the overlay matches the current access state before any
                // change event arrives.
                setWarningVisible();
            }
            catch (Exception ex)
            {
                EventReport evt = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                Lorlerix.API.Logging.EventLogger.TheEventLog.Add(evt);
            }
        }

        void lbr1_AccessEnabledChanged()
        {
            setWarningVisible();
        }

        private void setWarningVisible()
        {
            warningOverlay.Visibility = lbr1.AccessEnabled ? Visibility.Collapsed : Visibility.Visible;
        }

        void lbr1_ChannelChanged(int index)
        {
            SeptentrioLBR1.Instance.RaisePropertyChanged("BeamName");
            SeptentrioLBR1.Instance.RaisePropertyChanged("BeamListPopulated");
        }

        public void OnStatusTick(object sender, EventArgs args)
        {
            try
            {
                string brush = "NVPairValueBrush";
                // Any state other than Good picks the error brush, and the brush is looked up by
                // key in the application resources on every tick.
                if (SeptentrioLBR1.Instance.DeviceState != Lorlerix.API.ErrorLevelMode.Good)
                {
                    brush = "ErrorLevelBrush";
                }
                beamLabel.Foreground = (System.Windows.Media.Brush)Application.Current.Resources[brush];
            }
            catch (Exception ex)
            {
                EventReport evt = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                Lorlerix.API.Logging.EventLogger.TheEventLog.Add(evt);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            //Create config window, which is separate from Device Window
            DeviceWindow device = (DeviceWindow)Window.GetWindow(this);
            // The editor opens as its own window, not inside the device window's frame.
            EditBeamPage editBeam = new EditBeamPage();
            editBeam.Show();


        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the same callback that was registered on load.
            IXMETRA.Timer.UI.Remove(OnStatusTick);

            lbr1.ChannelChanged -= lbr1_ChannelChanged;
            lbr1.AccessEnabledChanged -= lbr1_AccessEnabledChanged;

            lbr1.StopChannelMonitors();
        }
    }
}
