/*
 * Shows CPU load and available memory, with the page bound to itself as its DataContext. Once a
 * second a UI-timer tick reads the processor and committed-memory performance counters and writes
 * them to Cpu and Memory. Their setters raise change notifications for both the raw and the
 * formatted properties. Cpu is a rolling average of the last 30 samples. Available memory is the
 * commit limit, read once in the constructor, minus the committed bytes, both in MB.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using IXMETRA;

using Lorlerix.API.Logging;

namespace Lorlerix.Device.LD6
{
    public partial class ResourceMonitorPage : Page, INotifyPropertyChanged
    {

        private const int TimerInterval = 1;
        private const int CpuAveragePeriod = 30;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Commit limit in MB. It is set once in the constructor and never refreshed.
        /// </summary>
        double cTotalMemory = 1;

        const double MB = 1024 * 1024;

        public ResourceMonitorPage()
        {

            PerformanceCounter cTotalMemoryCounter = new PerformanceCounter("Memory", "Commit Limit");
            cTotalMemory = cTotalMemoryCounter.NextValue() / MB;

        }


        public string CpuUsage { get { return string.Format("{0:F2}%", Cpu); } }

        /// <summary>
        /// Example: a limit of 4096 MB with 1024 MB committed gives Memory 3072, shown as "3072MB
        /// (75%)". Both numbers are truncated to integers.
        /// </summary>
        public string AvailableMemory { get { return string.Format("{0}MB ({1}%)", (int)Memory, (int)(100.0 * Memory / cTotalMemory)); } }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeComponent();

                DeviceWindow wnd = (DeviceWindow)Window.GetWindow(this);
                this.DataContext = this;
                // TimerInterval is used as seconds here, so the tick runs once a second and 30
                // samples cover about half a minute.
                IXMETRA.Timer.UI.FireEvery(new TimeSpan(0, 0, TimerInterval), new EventHandler(OnTimer));
            }
            catch (Exception ex)
            {
                EventReport eventReport = new EventReport("Caught Exception",EventType.Error,"System",ex.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
        }


        double cpuHistoryTotal = 0;

        List<double> cpuHistory = new List<double>();

        double mem;

        System.Diagnostics.PerformanceCounter cpuCounter;

        System.Diagnostics.PerformanceCounter memCounter;

        /// <summary>
        /// Both counters are created on the first tick and reused after that. Processor time is a
        /// rate counter, so its first NextValue reads 0, and that 0 enters the average.
        /// </summary>
        protected void OnTimer()
        {
            try
            {
                if (cpuCounter == null)
                {
                    cpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
                }

                if (memCounter == null)
                {
                    memCounter = new System.Diagnostics.PerformanceCounter("Memory", "Committed Bytes");
                }

                Cpu = cpuCounter.NextValue();
                Memory = memCounter.NextValue();
            }

            catch (Exception ex)
            {
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
        }

        public void OnTimer(object sender, EventArgs args)
        {
            OnTimer();
        }

        /// <summary>
        /// The getter averages the stored samples and returns 0 before any sample exists. The
        /// setter adds a sample and, once there are more than 30, removes the oldest from both the
        /// list and the total. For example, samples 10, 20 and 30 average 20.
        /// </summary>
        public double Cpu
        {
            get
            {
                if (cpuHistory.Count > 0)
                {
                    return cpuHistoryTotal / cpuHistory.Count;
                }
                return cpuHistoryTotal;
            }

            set
            {
                cpuHistory.Add(value);
                cpuHistoryTotal += value;

                if (cpuHistory.Count > CpuAveragePeriod)
                {
                    cpuHistoryTotal -= cpuHistory[0];
                    cpuHistory.RemoveAt(0);
                }

                RaisePropertyChanged("Cpu");
                RaisePropertyChanged("CpuUsage");
            }
        }

        /// <summary>
        /// The setter stores committed bytes converted to MB. The getter returns what is left of
        /// the commit limit.
        /// </summary>
        public double Memory
        {
            get
            {
                return cTotalMemory -  mem;
            }

            set
            {
                mem = value / MB;
                RaisePropertyChanged("Memory");
                RaisePropertyChanged("AvailableMemory");
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(new EventHandler(OnTimer));
        }


        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
