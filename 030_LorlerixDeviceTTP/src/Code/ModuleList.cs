using System;
using System.Collections.Generic;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
    /// <summary>
    /// The modules reported by the router, one entry per slot. The other replies name a module by
    /// its device type and update the matching entries; the overload chosen says which field.
    /// </summary>
    public class ModuleList : List<Module>
    {
        /// <summary>
        /// A Modules reply. An entry for the same slot is kept when type and model are unchanged,
        /// otherwise replaced. "empty" and "undefined" give None.
        /// </summary>
        public void Add(string slot, string deviceType, string deviceModel, int identSwitch, int carrierID)
        {
            DeviceType type = IsUnset(deviceType) ? DeviceType.None : (DeviceType)Enum.Parse(typeof(DeviceType), deviceType, true);
            DeviceModel model = IsUnset(deviceModel) ? DeviceModel.None : (DeviceModel)Enum.Parse(typeof(DeviceModel), deviceModel, true);
            int index = FindIndex(m => m.Slot == slot);
            if (index >= 0 && this[index].DeviceType == type && this[index].DeviceModel == model)
            {
                this[index].IdentSwitch = identSwitch;
                this[index].CarrierID = carrierID;
                return;
            }
            Module module = new Module(slot, type, model, identSwitch, carrierID);
            if (index >= 0)
            {
                this[index] = module;
            }
            else
            {
                Add(module);
            }
        }

        /// <summary>
        /// An AntennaBias reply: "on" or "off".
        /// </summary>
        public void Add(string deviceType, string antennaState)
        {
            foreach (Module m in Matching(deviceType)) m.AntennaState = antennaState;
        }

        /// <summary>
        /// A ModuleReset reply: the reset line state.
        /// </summary>
        public void Add(string deviceType, string moduleState, int reset)
        {
            foreach (Module m in Matching(deviceType)) m.ModuleState = moduleState;
        }

        /// <summary>
        /// A ConfigAccess reply: "open" or "closed".
        /// </summary>
        public void Add(string deviceType, string access, int config, int accessFlag)
        {
            foreach (Module m in Matching(deviceType)) m.Access = access;
        }

        /// <summary>
        /// A ModulePower reply: "on" or "off".
        /// </summary>
        public void Add(string deviceType, string powerState, bool power)
        {
            foreach (Module m in Matching(deviceType)) m.ModulePowerState = powerState;
        }

        /// <summary>
        /// Index of the first module of the type, or -1.
        /// </summary>
        public int GetIndex(DeviceType deviceType)
        {
            return FindIndex(m => m.DeviceType == deviceType);
        }

        private List<Module> Matching(string deviceType)
        {
            DeviceType type = (DeviceType)Enum.Parse(typeof(DeviceType), deviceType, true);
            return FindAll(m => m.DeviceType == type);
        }

        private static bool IsUnset(string text)
        {
            return string.Compare(text, "empty", true) == 0 || string.Compare(text, "undefined", true) == 0;
        }
    }
}
