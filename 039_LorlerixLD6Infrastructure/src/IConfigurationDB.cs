/*
 * Splits the stored configuration into two interfaces. IConfigurationDB writes serial line
 * standards, serial settings, port mappings, TCP bridges, antenna bias, config access, thermal set
 * points and module slots. IConfigurationSnapshot reads four of these back as typed
 * DataSetConfiguration tables.
 */
namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Writable access to the stored LD6 configuration.
    /// </summary>
    public interface IConfigurationDB
    {
        void setSerialLine(COMPorts comPort, COMPortState state);

        void setSerialExt(COMPorts comPort, BaudRate baud, DataBits dataBits, StopBits stopBits, Parity parity);

        /// <summary>
        /// Internal serial lines are addressed by device type and device port rather than by COM
        /// port number, unlike setSerialExt.
        /// </summary>
        void setSerialInt(DeviceType deviceType, DevicePort devicePort, BaudRate baud, DataBits dataBits, StopBits stopBits, Parity parity);

        void setSerialMapping(COMPorts comPort, int port);

        void setTCPBridge(int portA, int portB);

        void setAntennaBias(DeviceType deviceType, bool onOff);

        void setConfigAccess(DeviceType deviceType, bool onOff);

        void setThermalControl(int setPointPosition, int setPointValue);

        void setModuleControl(int slot, DeviceType module, DeviceModel model);
    }

    /// <summary>
    /// Read access to a copy of the stored LD6 configuration.
    /// </summary>
    public interface IConfigurationSnapshot
    {
        DataSetConfiguration.SerialLineDataTable getSerialLine();

        DataSetConfiguration.SerialMappingDataTable getSerialMapping();

        DataSetConfiguration.TCPBridgeDataTable getTCPBridge();

        DataSetConfiguration.ModuleStateDataTable getModuleState();
    }
}
