using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// The data sources the routing wizard offers (routing.cfg in the MMI folder): each device
    /// with its IO sources, their valid baud rates, default rate and whether only one port may
    /// carry them.
    /// </summary>
    public class RoutingConfig
    {
        [XmlElement("Device")]
        public List<DataSourceDeviceConfig> Devices = new List<DataSourceDeviceConfig>();

        /// <summary>
        /// The device of that name, or null.
        /// </summary>
        public DataSourceDeviceConfig FindDevice(string name)
        {
            return Devices.Find(d => d.Name == name);
        }
    }

    public class DataSourceDeviceConfig
    {
        [XmlAttribute]
        public string Name;

        [XmlElement("IoSource")]
        public List<DataSourceIOConfig> IoSources = new List<DataSourceIOConfig>();

        /// <summary>
        /// The IO source of that name, or null.
        /// </summary>
        public DataSourceIOConfig FindSource(string name)
        {
            return IoSources.Find(s => s.Name == name);
        }
    }

    public class DataSourceIOConfig
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public int DefaultBaudRate = 9600;

        [XmlAttribute]
        public bool ConfigurableOnce;

        [XmlElement("BaudRate")]
        public List<int> ValidBaudRates = new List<int>();
    }
}
