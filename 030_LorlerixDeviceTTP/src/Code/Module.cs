/*
 * Describes one module: its slot, device type, model, ident switch and carrier ID, plus four text
 * states that are filled in later. The slot, type and model can only be set in the constructor.
 * The other fields stay writable through their properties.
 */
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
    public class Module
    {
        private string slot;
        private DeviceType deviceType;
        private DeviceModel deviceModel;
        /// <summary>
        /// These four string states start out null and stay null until their setters are called, so
        /// null means no value has been stored yet.
        /// </summary>
        private string antennaState;
        private string moduleState;
        private string modulePowerState;
        private string access;
        private int identSwitch;
        private int carrierID;

        /// <summary>
        /// Sets only the identity fields and the two integers; the antenna, module, power and
        /// access states remain null.
        /// </summary>
        public Module(string _slot, DeviceType _deviceType, DeviceModel _deviceModel, int _identSwitch, int _carrierID)
        {
            slot = _slot;
            deviceType = _deviceType;
            deviceModel = _deviceModel;
            identSwitch = _identSwitch;
            carrierID = _carrierID;
        }

        /// <summary>
        /// Slot, DeviceType and DeviceModel have getters only, so they cannot change after
        /// construction.
        /// </summary>
        public string Slot
        {
            get { return slot; }
        }

        public DeviceModel DeviceModel
        {
            get
            {
                return deviceModel;
            }
        }

        public DeviceType DeviceType
        {
            get { return deviceType; }
        }

        public string AntennaState
        {
            get { return antennaState; }
            set { antennaState = value; }
        }

        public string ModuleState
        {
            get { return moduleState; }
            set { moduleState = value; }
        }

        public string ModulePowerState
        {
            get { return modulePowerState; }
            set { modulePowerState = value; }
        }

        public string Access
        {
            get { return access; }
            set { access = value; }
        }

        public int IdentSwitch
        {
            get { return identSwitch; }
            set { identSwitch = value; }
        }

        public int CarrierID
        {
            get { return carrierID; }
            set { carrierID = value; }
        }

    }
}
