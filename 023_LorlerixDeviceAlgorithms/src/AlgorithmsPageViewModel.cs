/*
 * Backs a wizard page where the user picks an algorithm number on a text wheel, and copies that
 * choice into the shared NMEA setup. SetSelectedItem fills the wheel from GetDevicesList and
 * selects its first entry. GetNMEASettings later reads the selected value and writes the number,
 * service name and output strings into both NMEASetup and NMEASetup.OldSetup. Each step logs
 * exceptions through AddInUI.LogEvent instead of passing them to the caller.
 */
using System;
using System.Linq;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API.Logging;
using Lorlerix.Utils;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Lorlerix.Device.HostViews;

namespace Lorlerix.Device.Algorithms
{
    public class AlgorithmsPageViewModel : NMEAWizardPageViewModelBase
    {
        #region Private Data
        /// <summary>
        /// The wheel whose selected item supplies the algorithm number. It is created in the
        /// constructor, so it is non-null unless the setter replaces it.
        /// </summary>
        private LD6LCDTextWheel selectedDevice;
        #endregion
        #region Constructors
        public AlgorithmsPageViewModel(NMEASetup comSetup, string pageIndex)
            : base(comSetup, pageIndex)
        {
            selectedDevice = new LD6LCDTextWheel();
        }
        #endregion
        #region Public Methods And Properties
        public LD6LCDTextWheel SelectedDevice
        {
            get { return selectedDevice; }
            set { selectedDevice = value; }
        }
        public override string PageDisplayName
        {
            get { return "Select Solution"; }
        }

        public ObservableCollection<TextWheelItem> GetDevicesList()
        {
            try
            {
                ObservableCollection<TextWheelItem> list = new ObservableCollection<TextWheelItem>();
                string serviceName = "";
                // The loop does not stop at the first match, so if several Single-port mappings
                // exist, the last one's service name is used.
                foreach (DevicePortMapping mapping in DevicePortMapping.PortMappings[DeviceType.Algorithm])
                {
                    if (mapping.DevicePort == DevicePort.Single)
                    {
                        serviceName = mapping.ServiceName;
                    }
                }
                // Scans every running process. The list is filled only if a process name contains
                // the service name and DeviceManager reports at least one algorithm.
                Process[] procList = Process.GetProcesses();
                foreach (Process p in procList)
                {
                    
                    if (p.ProcessName.Contains(serviceName))
                    {
                        if (DeviceManager.Instance.AlgorithmLst.Count > 0) // We found >= 1 of our Algorithm Processes running.
                        {
                            // The same three entries are added whatever the algorithm count is,
                            // once it is above zero. The break stops the scan after the first
                            // matching process, so they are added only once.
                            list.Add(new TextWheelItem("1", 1));
                            list.Add(new TextWheelItem("2", 2));
                            list.Add(new TextWheelItem("3", 3));
                            break;
                        }
                    }
                }
                // An empty list means no process matched or no algorithms were listed. Null is
                // returned only after a logged exception.
                return list;
            }
            catch (Exception eGetList)
            {
                AddInUI.LogEvent("Caught Exception", eGetList.ToString(), EventType.Error);
            }
            return null;
        }
        public override void GetNMEASettings()
        {
            try
            {
                // If nothing is selected, this line throws before anything is assigned. The
                // exception is logged and the setup keeps its previous values.
                int index = (int)selectedDevice.SelectedItem.Value;
                this.NMEASetup.AlgorithmNumber = index;
                // Each value is written to OldSetup as well, so the current and old setups end up
                // with the same algorithm data.
                this.NMEASetup.OldSetup.AlgorithmNumber = index;
                this.NMEASetup.ServiceName = Algorithms.Instance.GetAlgorithmsOutput(index);
                this.NMEASetup.OldSetup.ServiceName = Algorithms.Instance.GetAlgorithmsOutput(index);
                this.NMEASetup.NMEAStrings = Algorithms.Instance.GetOutput(index);
                this.NMEASetup.OldSetup.NMEAStrings = Algorithms.Instance.GetOutput(index);
            }
            catch (Exception eGetList)
            {
                AddInUI.LogEvent("Caught Exception", eGetList.ToString(), EventType.Error);
            }
            return;
        }

        public override bool SettingsAreValid()
        {
            // No check is made here; every selection is accepted.
            return true;
        }

        public override void SetSelectedItem()
        {
            try
            {
                ObservableCollection<TextWheelItem> list = GetDevicesList();
                // If GetDevicesList logged an exception, the null it returned is passed straight
                // to loadList. The 0 selects the first entry.
                selectedDevice.loadList(list, 0);

            }
            catch (Exception eGetList)
            {
                AddInUI.LogEvent("Caught Exception", eGetList.ToString(), EventType.Error);
            }
        }
        #endregion
    }
}
