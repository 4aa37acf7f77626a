using System;
using System.Collections.Generic;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
    /// <summary>
    /// The router's external COM ports, one entry per port; each reply fills its own group of
    /// settings in the port's entry.
    /// </summary>
    public class ComPortList : List<ComPort>
    {
        /// <summary>
        /// A SerialLine reply: the line standard.
        /// </summary>
        public void Add(string comPort, string comPortState)
        {
            COMPorts port = Parse<COMPorts>(comPort);
            COMPortState state = Parse<COMPortState>(comPortState);
            int index = GetIndex(port);
            if (index < 0)
            {
                Add(new ComPort(port, state));
            }
            else
            {
                this[index].ComPortState = state;
            }
        }

        /// <summary>
        /// A SerialExt reply: the line settings.
        /// </summary>
        public void Add(string comPort, string baudRate, string dataBits, string stopBits, string parity)
        {
            COMPorts port = Parse<COMPorts>(comPort);
            BaudRate baud = Parse<BaudRate>(baudRate);
            DataBits data = Parse<DataBits>(dataBits);
            StopBits stop = Parse<StopBits>(stopBits);
            Parity par = Parse<Parity>(parity);
            int index = GetIndex(port);
            if (index < 0)
            {
                Add(new ComPort(port, baud, data, stop, par));
                return;
            }
            this[index].BaudRate = baud;
            this[index].DataBits = data;
            this[index].StopBits = stop;
            this[index].Parity = par;
        }

        /// <summary>
        /// A SerialMapping reply: the TCP port mapped to the COM port (0 for none).
        /// </summary>
        public void Add(string comPort, int tcpPort)
        {
            COMPorts port = Parse<COMPorts>(comPort);
            int index = GetIndex(port);
            if (index < 0)
            {
                Add(new ComPort(port, tcpPort));
            }
            else
            {
                this[index].TCPPort = tcpPort;
            }
        }

        /// <summary>
        /// Index of the port's entry, or -1.
        /// </summary>
        public int GetIndex(COMPorts comPort)
        {
            return FindIndex(c => c.CPort == comPort);
        }

        private static T Parse<T>(string text)
        {
            return (T)Enum.Parse(typeof(T), text, true);
        }
    }
}
