/*
 * Shows live L-band device status: a beam summary and the status monitors from the singleton's
 * RemoteLBandStatusMonitor. On load, DataContainer binds to the singleton while beamSummary binds
 * to this page. Loading also starts the controller's status monitor and a one-second timer that
 * raises FrameSync, SignalLock, AccessEnabled and SNR on the singleton so those bindings read
 * again. BeamSummary is raised again on channel changes and on any singleton property change.
 * Unload removes the handlers and stops both the status monitor and the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using static IXMETRA.Timer;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.CorrectionDevice;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using System.Runtime.CompilerServices;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    public partial class Info2Page : INotifyPropertyChanged
    {
        /// <summary>
        /// Held as IDemodulatorConfig; this page uses only its ChannelChanged event.
        /// </summary>
        IDemodulatorConfig lbr1 = SeptentrioLBR1.Instance.Controller;
        public Info2Page()
        {
            InitializeComponent();
        }

        #region Beam Summary

        /// <summary>
        /// The beam name
        /// </summary>
        public string BeamSummary
        {
            get
            {
                IChannel beam = SeptentrioLBR1.Instance.CurrentBeam;
                if (beam == null)
                {
                    return "No beam";
                }

                // Frequency is divided by 1e6 and shown to four decimals: 1545525000 gives
                // "1545.5250".
                string freq = (beam.Frequency / 1e6).ToString("0.0000");

                // Name comes from the channel extras under the key channelname, so the result
                // reads like name/1545.5250.
                string name = beam.ChannelExtras["channelname"];
                return name + "/" + freq;
               
            }
        }
        #endregion

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeComponent();
                RemoteLBandStatusMonitor remoteLBandStatusMonitor = SeptentrioLBR1.Instance.StatusMonitors;

                DataContainer.DataContext = SeptentrioLBR1.Instance;

                lbr1.ChannelChanged += lbr1_ChannelChanged;

                // Overrides the inherited context so beamSummary binds to this page's BeamSummary
                // rather than to the singleton.
                this.beamSummary.DataContext = this;

                statusViewer.AddMonitor(remoteLBandStatusMonitor.DataMonitor);
                statusViewer.AddMonitor(remoteLBandStatusMonitor.SecondaryDataMonitor);


                // Any singleton property change raises BeamSummary on this page.
                SeptentrioLBR1.Instance.PropertyChanged += Instance_PropertyChanged;

                SeptentrioLBR1.Instance.Controller.StartStatusMonitor();

                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(1), Tick);


            }
            catch (Exception ex)
            {
                EventReport evt = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                Lorlerix.API.Logging.EventLogger.TheEventLog.Add(evt);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            SeptentrioLBR1.Instance.PropertyChanged -= Instance_PropertyChanged;
            // Each step undoes its counterpart in Page_Loaded.
            SeptentrioLBR1.Instance.Controller.StopStatusMonitor();
            lbr1.ChannelChanged -= lbr1_ChannelChanged;

            IXMETRA.Timer.UI.Remove(Tick);
        }
        private void Tick(object sender, EventArgs args)
        {
            SeptentrioLBR1.Instance.RaisePropertyChanged("FrameSync");
            SeptentrioLBR1.Instance.RaisePropertyChanged("SignalLock");
            SeptentrioLBR1.Instance.RaisePropertyChanged("AccessEnabled");
            SeptentrioLBR1.Instance.RaisePropertyChanged("SNR");
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("BeamSummary");
        }

        void lbr1_ChannelChanged(int index)
        {
            RaisePropertyChanged("BeamSummary");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check covers the case where no binding has subscribed yet.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
