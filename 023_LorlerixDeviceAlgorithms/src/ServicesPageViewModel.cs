/*
 * Wizard page model for choosing a service. SetSelectedItem builds the options from the services
 * enabled in Algorithms.Instance, loads them into the wheel and selects the entry for the current
 * ServiceName. GetNMEASettings writes the chosen item's value back into NMEASetup.ServiceName.
 * Both methods log exceptions instead of throwing, and SettingsAreValid always returns true.
 */
using System.Collections.ObjectModel;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInViews;

namespace Lorlerix.Device.Algorithms
{
    public class ServicesPageViewModel : NMEAWizardPageViewModelBase
    {
        private LD6LCDTextWheel selectedDevice;

        public ServicesPageViewModel(NMEASetup comSetup, string pageIndex) : base(comSetup, pageIndex)
        {
            // The wheel is created here, so SelectedDevice is not null unless the setter assigns
            // null.
            this.selectedDevice = new LD6LCDTextWheel();
        }


        public LD6LCDTextWheel SelectedDevice
        {
            get
            {
                return this.selectedDevice;
            }
            set
            {
                this.selectedDevice = value;
            }
        }
        

        public override string PageDisplayName
        {
            get { return "Select Service"; }
        }


        /// <summary>
        /// "Best" is always added first, and the other two entries are added only if their service
        /// is enabled. With only Glonass enabled, the list is "Best" followed by the item whose
        /// value is "dGlo".
        /// </summary>
        ObservableCollection<TextWheelItem> GetServiceIoList()
        {
            ObservableCollection<TextWheelItem> options = new ObservableCollection<TextWheelItem>();
            
            options.Add(new TextWheelItem("Best", "Best"));
            if (Algorithms.Instance.EnabledServices.Contains(PositionService.Standard))
            {
                options.Add(new TextWheelItem("Std", "Std"));
            }

            if (Algorithms.Instance.EnabledServices.Contains(PositionService.Glonass))
            {
                options.Add(new TextWheelItem("Std²", "dGlo"));
            }

            return options;
        }


        public override void GetNMEASettings()
        {
            try
            {
                // If SelectedItem is null, this line throws; the exception is logged and
                // ServiceName keeps its old value.
                this.NMEASetup.ServiceName = this.selectedDevice.SelectedItem.Value.ToString();
            }
            catch (System.Exception ex)
            {
                AddInUI.LogEvent("Caught Exception", ex.ToString(), EventType.Error);
            }
        }


        public override bool SettingsAreValid()
        {
            return true;
        }
        

        public override void SetSelectedItem()
        {
            try
            {
                ObservableCollection<TextWheelItem> deviceCoded = GetServiceIoList();
                // The list has to be loaded before SelectValue, so that the stored service can be
                // matched against its entries.
                this.selectedDevice.loadList(deviceCoded, 0);
                this.selectedDevice.SelectValue(DisplayFriendlyName(this.NMEASetup.ServiceName));
            }
            catch (System.Exception ex)
            {
                AddInUI.LogEvent("Caught Exception", ex.ToString(), EventType.Error);
            }
        }
    }
}
