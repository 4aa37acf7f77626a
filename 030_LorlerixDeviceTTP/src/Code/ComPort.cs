/*
 * Holds the settings of one COM port: its line state, its serial parameters and a mapped TCP port.
 * Each of the three constructors fills only its own subset of fields, and the others keep their
 * defaults (0 or the enum's zero value). The setters overwrite without any checks.
 */
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
    public class ComPort
    {
        /// <summary>
        /// Stays 0 unless the third constructor or the TCPPort setter supplies a value.
        /// </summary>
        private int tcpPort;
        private COMPorts comPort;
        private COMPortState comPortState;
        private BaudRate baudRate;
        private DataBits dataBits;
        private StopBits stopBits;
        private Parity parity;

        /// <summary>
        /// Line state only; the serial parameters and the TCP port keep their defaults.
        /// </summary>
        public ComPort(COMPorts _comPort, COMPortState _comPortState)
        {
            comPort = _comPort;
            comPortState = _comPortState;
        }

        /// <summary>
        /// Serial parameters only; the line state stays at its default and the TCP port at 0.
        /// </summary>
        public ComPort(COMPorts _comPort, BaudRate _baudRate, DataBits _dataBits, StopBits _stopBits, Parity _parity)
        {
            comPort = _comPort;
            baudRate = _baudRate;
            dataBits = _dataBits;
            stopBits = _stopBits;
            parity = _parity;
        }

        /// <summary>
        /// Port-to-TCP mapping only; the state and the serial parameters stay at their defaults.
        /// </summary>
        public ComPort(COMPorts _comPort, int _tcpPort)
        {
            comPort = _comPort;
            tcpPort = _tcpPort;
        }

        public int TCPPort
        {
            get { return tcpPort; }
            set { tcpPort = value; }
        }

        public COMPorts CPort
        {
            get { return comPort; }
            set { comPort = value; }
        }

        public COMPortState ComPortState
        {
            get { return comPortState; }
            set { comPortState = value; }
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
