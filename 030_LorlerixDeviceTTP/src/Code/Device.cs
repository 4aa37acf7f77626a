/*
 * Holds the serial settings of one port of an internal device: device type, port, baud rate, data
 * bits, stop bits and parity. These are the same six values that TTPDriver.SetSerialInt sends as
 * parameters. The only constructor requires all six, so no field is left at a default.
 */
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
    public class Device
    {
        private DeviceType deviceType;
        private DevicePort devicePort;
        private BaudRate baudRate;
        private DataBits dataBits;
        private StopBits stopBits;
        private Parity parity;

        /// <summary>
        /// The parameter order matches the argument order of SetSerialInt, so values can be passed
        /// straight through.
        /// </summary>
        public Device(DeviceType _deviceType, DevicePort _devicePort, BaudRate _baudRate, DataBits _databits, StopBits _stopBits, Parity _parity)
        {
            deviceType = _deviceType;
            devicePort = _devicePort;
            baudRate = _baudRate;
            dataBits = _databits;
            stopBits = _stopBits;
            parity = _parity;
        }

        public DeviceType DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        public DevicePort DevicePort
        {
            get { return devicePort; }
            set { devicePort = value; }
        }

        public BaudRate BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        public DataBits DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }

        public StopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        public Parity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

    }
}
