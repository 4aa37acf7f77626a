/*
 * Lets the user edit HDOP, PDOP and VDOP masks on a three-column wheel and applies them to every
 * configured fix service in the same PPP or non-PPP group as the service being edited. The
 * constructor seeds each column from the stored masks. A 0.1 second timer and wheel changes drive
 * OnDOPTick, and Enter_Click writes the masks and asks the engines to reload. The static updating
 * flag links these steps: Enter stays disabled from the write until the tick sees every affected
 * service report the new values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using Lorlerix.LD6.Infrastructure;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
    public partial class EditDOPsPage : StaticLD6LCDWindow
    {
        public Navigation nav;
        private Algorithms algorithms;
        public ObservableCollection<TextWheelItem> possibleChars;
        private PositionService currentService;
        /// <summary>
        /// Static, so the pending-reload state outlives a single page instance; a page built while
        /// a reload is pending starts with Enter disabled.
        /// </summary>
        private static bool updating;
        /// <summary>
        /// True when the edited service is a PPP one; it decides which group of services Enter
        /// writes to and which group the tick checks.
        /// </summary>
        private bool editingPPP;
        /// <summary>
        /// Mask texts last written by Enter, or read at construction, compared against each
        /// service's stored masks while updating is set.
        /// </summary>
        private string setH;
        private string setP;
        private string setV;

        public EditDOPsPage(PositionService currentService)
        {
            this.InitializeComponent();

            this.currentService = currentService;
            editingPPP = IsPPP(currentService);
            algorithms = Algorithms.Instance;

            dopmasks.initialiseExtendedTextWheel(3);
            // HDOP
            int hIndex = 1;
            setH = algorithms.GetHDOPMask(currentService);
            // TryParse always sets hIndex, to 0 when the text isn't an integer, giving index -1. A
            // mask of "5" gives index 4, which is the item "5" in the 1 to 100 list.
            int.TryParse(setH, out hIndex);
            dopmasks.loadList(populateList(),
               hIndex - 1,
               0,
               "HDOP");

            // PDOP
            int pIndex = 1;
            setP = algorithms.GetPDOPMask(currentService);
            int.TryParse(setP, out pIndex);
            dopmasks.loadList(populateList(),
               pIndex - 1,
               1,
               "PDOP");

            // VDOP
            int vIndex = 1;
            setV = algorithms.GetVDOPMask(currentService);
            int.TryParse(setV, out vIndex);
            dopmasks.loadList(populateList(),
               vIndex - 1,
               2,
               "VDOP");
            
            btnEnter.IsEnabled = !updating;

            this.DataContext = this;
        }

        /// <summary>
        /// Builds a fresh list of items "1" to "100" with values 1 to 100 on each call, so each
        /// wheel column gets its own items; it logs and returns null if that fails.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList()
        {
            possibleChars = new ObservableCollection<TextWheelItem>();

            try
            {
                ObservableCollection<TextWheelItem> listOfChars = new ObservableCollection<TextWheelItem>();

                for (int i = 1; i <= 100; i++)
                {
                    listOfChars.Add(new TextWheelItem(i.ToString(), i));
                }
                return listOfChars;
            }
            catch (Exception e)
            {
                EventReport evnt = new EventReport("Caught Exception", EventType.Error, "Algorithms", e.ToString());
                EventLogger.TheEventLog.Add(evnt);
            }
            return null;
        }

        private bool IsPPP(PositionService service)
        {
            // Groups services by enum name: names starting with Ultra or Apex count as PPP, so
            // Ultra gives true and Standard gives false.
            string svc = service.ToString().ToLower();
            return svc.StartsWith("ultra") || svc.StartsWith("apex");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title.Content = PageIndex + "-E: " + title.Content;
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.1), OnDOPTick);
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Remove the tick handler when unloading
            IXMETRA.Timer.UI.Remove(OnDOPTick);
        }

        protected void OnDOPTick()
        {
            try
            {
                bool allMatch = true;
                if (updating)
                {
                    // Check config file for changes as expected & re-enable Enter
                    foreach (PositionService svc in Enum.GetValues(typeof(PositionService)))
                    {
                        if (svc != PositionService.Unknown && svc != PositionService.ErrorEstimator && AlgorithmsINI.FixServices.ContainsKey(svc))
                        {
                            bool isPPP = IsPPP(svc);
                            // !(a ^ b) is true when both flags agree, so a PPP edit checks only
                            // PPP services and a non-PPP edit checks only the rest.
                            if (!(editingPPP ^ isPPP))
                            {
                                allMatch &= (String.Compare(algorithms.GetHDOPMask(svc), setH, true) == 0 &&
                                             String.Compare(algorithms.GetPDOPMask(svc), setP, true) == 0 &&
                                             String.Compare(algorithms.GetVDOPMask(svc), setV, true) == 0);
                            }
                        }
                    }
                    // Only when every checked service reports the written masks, compared
                    // case-insensitively, is the reload treated as done and Enter re-enabled; the
                    // thread then blocks for one second.
                    if (allMatch)
                    {
                        updating = false;
                        btnEnter.IsEnabled = true;
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // Check the state of the dop masks & decide whether to enable the Enter button
                    string s1 = dopmasks.GetCurrentValue(0).Value.ToString();
                    string s2 = dopmasks.GetCurrentValue(1).Value.ToString();
                    string s3 = dopmasks.GetCurrentValue(2).Value.ToString();

                    // Enter is enabled only when at least one column differs from the stored mask
                    // of the edited service, so an unchanged selection can't be sent again.
                    allMatch = ((String.Compare(algorithms.GetHDOPMask(currentService), s1, true) == 0 &&
                                 String.Compare(algorithms.GetPDOPMask(currentService), s2, true) == 0 &&
                                 String.Compare(algorithms.GetVDOPMask(currentService), s3, true) == 0));
                    btnEnter.IsEnabled = !allMatch;
                }
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        public void OnDOPTick(object sender, EventArgs args)
        {
            OnDOPTick();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            setH = dopmasks.GetCurrentValue(0).Value.ToString();
            setP = dopmasks.GetCurrentValue(1).Value.ToString();
            setV = dopmasks.GetCurrentValue(2).Value.ToString();

            // Set the config file using the new mask settings
            foreach (PositionService svc in Enum.GetValues(typeof(PositionService)))
            {
                // Writes all three masks to every service in FixServices whose PPP group matches
                // the edited service.
                if (AlgorithmsINI.FixServices.ContainsKey(svc))
                {
                    bool isPPP = IsPPP(svc);
                    if (!(editingPPP ^ isPPP))
                    {
                        algorithms.SetDOPMasks(svc, setH, setP, setV);
                    }
                }
            }

            // Tell engines to reload ini file
            Trace.WriteLine("Request reload of ini file " + DateTime.Now.ToLongTimeString(), "Edit DOPs");
            algorithms.ReloadIniFile();
            // disable the enter button until updates have come through
            updating = true;
            btnEnter.IsEnabled = !updating;
        }

        private void dopmasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnDOPTick();
        }

    }
}
