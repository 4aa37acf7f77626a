/*
 * Holds one device's type, COM port and TCP number as a plain mutable record. The constructor sets
 * all three together, and each can then be changed on its own through its property. No value is
 * checked, so an unknown device type or an out-of-range number is stored as given.
 */
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
    public class AdminItem
    {
        DeviceType device;
        COMPorts com;
        int tcp;

        public AdminItem(DeviceType _device, COMPorts _com, int _tcp)
        {
            device = _device;
            com = _com;
            tcp = _tcp;
        }

        public DeviceType DeviceType
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
            }
        }
        public COMPorts COM
        {
            get
            {
                return com;
            }
            set
            {
                com = value;
            }
        }
        public int TCP
        {
            get
            {
                return tcp;
            }
            set
            {
                tcp = value;
            }
        }
    }
}
