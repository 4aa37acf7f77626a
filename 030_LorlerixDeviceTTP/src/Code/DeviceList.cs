/*
 * Keeps the internal serial settings reported for each device type and port, and a new report
 * replaces the whole entry for its pair. Every text field is parsed into its enum, ignoring case,
 * and a name that doesn't parse throws before the list changes.
 */
using System;
using System.Collections.Generic;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
    /// <summary>
    /// The internal serial settings reported by SerialInt, one entry per device type and port.
    /// </summary>
    public class DeviceList : List<Device>
    {
        public void Add(string deviceType, string devicePort, string baudRate, string dataBits, string stopBits, string parity)
        {
            Device device = new Device(
                (DeviceType)Enum.Parse(typeof(DeviceType), deviceType, true),
                (DevicePort)Enum.Parse(typeof(DevicePort), devicePort, true),
                (BaudRate)Enum.Parse(typeof(BaudRate), baudRate, true),
                (DataBits)Enum.Parse(typeof(DataBits), dataBits, true),
                (StopBits)Enum.Parse(typeof(StopBits), stopBits, true),
                (Parity)Enum.Parse(typeof(Parity), parity, true));
            // Entries are keyed on type and port together, so one device type can hold several
            // ports.
            int index = FindIndex(d => d.DeviceType == device.DeviceType && d.DevicePort == device.DevicePort);
            if (index < 0)
            {
                Add(device);
            }
            else
            {
                this[index] = device;
            }
        }
    }
}
