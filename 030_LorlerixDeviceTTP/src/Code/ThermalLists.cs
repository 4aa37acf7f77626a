using System.Collections.Generic;

namespace Lorlerix.Device.TTP.Code
{
    /// <summary>
    /// Thermal set points by name ("Setpoint1" to "Setpoint3"); a new reading replaces the value.
    /// </summary>
    public class ThermalList : List<ThermalItem>
    {
        public void Add(string item, int value)
        {
            int index = GetIndex(item);
            if (index < 0)
            {
                Add(new ThermalItem(item, value));
            }
            else
            {
                this[index].Value = value;
            }
        }

        /// <summary>
        /// Index of the named item, or -1.
        /// </summary>
        public int GetIndex(string item)
        {
            return FindIndex(t => t.Item == item);
        }

        /// <summary>
        /// The set point with the given number (1 to 3), or null if none has been reported.
        /// </summary>
        public ThermalItem FromSetpointNumber(int number)
        {
            int index = GetIndex("Setpoint" + number);
            return index < 0 ? null : this[index];
        }
    }

    /// <summary>
    /// Temperature sensor readings by name; a new reading replaces the value.
    /// </summary>
    public class SensorList : List<SensorItem>
    {
        public void Add(string item, int value)
        {
            int index = FindIndex(s => s.Item == item);
            if (index < 0)
            {
                Add(new SensorItem(item, value));
            }
            else
            {
                this[index].Value = value;
            }
        }
    }

    /// <summary>
    /// Fan states by name; a new reading replaces the value.
    /// </summary>
    public class FanList : List<FanItem>
    {
        public void Add(string item, string value)
        {
            int index = FindIndex(f => f.Item == item);
            if (index < 0)
            {
                Add(new FanItem(item, value));
            }
            else
            {
                this[index].Value = value;
            }
        }
    }

    /// <summary>
    /// The TCP port pairs the router bridges; a pair is held once.
    /// </summary>
    public class BridgeList : List<BridgeItem>
    {
        public void Add(int tcpPort1, int tcpPort2)
        {
            if (FindIndex(b => b.TCPPort1 == tcpPort1 && b.TCPPort2 == tcpPort2) < 0)
            {
                Add(new BridgeItem(tcpPort1, tcpPort2));
            }
        }

        public void Remove(int tcpPort1, int tcpPort2)
        {
            RemoveAll(b => b.TCPPort1 == tcpPort1 && b.TCPPort2 == tcpPort2);
        }
    }
}
