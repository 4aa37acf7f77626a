/*
 * Describes how one I/O channel is opened: none, a serial port, or a client socket to a host and
 * port. Instances come only from the factories or from ReadFrom, and Type decides which of the
 * stored fields mean anything. WriteTo and ReadFrom use the same tag names in the same order, so
 * an element written by one can be read back by the other. IsTheSame and ToString look only at the
 * fields that belong to the current Type. Fields for the other kind keep the neutral defaults set
 * by the constructors.
 */
namespace Dravonix.Work
{
	using System;
	using System.Text;
	using System.Xml.Linq;
	using IXMETRA;
	using IXMETRA.IO;
	using IXMETRA.Sharp;

	/*========================================================================*/

	public struct IOSystemParam
	{
		/// <summary>
		/// Selects the active field group. Serial fields matter only for SerialPort, socket fields
		/// only for ClientSocket.
		/// </summary>
		private IOSystemType type;
		private int			serialPort;
		private IOSystemBaudRates serialBaud;
		private IOSystemDataBits serialDataBits;
		private IOSystemStopBits serialStopBits;
		private IOSystemParity serialParity;
		private string		socketHost;
		private int			socketPort;


		/// <summary>
		/// Shared None value. Being a struct, each read of None hands out a copy, so callers cannot
		/// alter this instance.
		/// </summary>
		private static IOSystemParam none = new IOSystemParam(IOSystemType.None);

		/*======================================================================*/

		private IOSystemParam(IOSystemType dummy)
		{
			this.type = IOSystemType.None;
			this.socketHost = string.Empty;
			this.socketPort = 0;

			this.serialPort = 0;
			this.serialBaud = IOSystemBaudRates.b9600;
			this.serialDataBits = IOSystemDataBits.d8;
			this.serialStopBits = IOSystemStopBits.One;
			this.serialParity = IOSystemParity.None;
		}

		/*======================================================================*/

		private IOSystemParam(string host, int port)
		{
			this.type = IOSystemType.ClientSocket;
			this.socketHost = host;
			this.socketPort = port;

			this.serialPort = 0;
			this.serialBaud = IOSystemBaudRates.b9600;
			this.serialDataBits = IOSystemDataBits.d8;
			this.serialStopBits = IOSystemStopBits.One;
			this.serialParity = IOSystemParity.None;
		}

		/*======================================================================*/

		private IOSystemParam(int portNumber, IOSystemBaudRates baudRate,
			 IOSystemDataBits dataBits, IOSystemParity parity, IOSystemStopBits stopBits)
		{
			this.type = IOSystemType.SerialPort;
			this.socketHost = "";
			this.socketPort = 0;

			this.serialPort = portNumber;
			this.serialBaud = baudRate;
			this.serialDataBits = dataBits;
			this.serialStopBits = stopBits;
			this.serialParity = parity;
		}

		/*======================================================================*/

		public static IOSystemParam None
		{
			get => none;
        }

		/*======================================================================*/

		public static IOSystemParam CreateClientSocket(string host, int port)
		{
			return new IOSystemParam(host, port);
		}

		/*======================================================================*/

		public static IOSystemParam CreateSerialPort(int portNumber, IOSystemBaudRates baudRate,
			 IOSystemStopBits stopBits, IOSystemParity parity)
		{
			return new IOSystemParam(portNumber, baudRate, IOSystemDataBits.d8, parity, stopBits);
		}

		/*======================================================================*/

		public static IOSystemParam CreateSerialPort(int portNumber, IOSystemBaudRates baudRate,
			 IOSystemDataBits dataBits, IOSystemParity parity, IOSystemStopBits stopBits)
		{
			return new IOSystemParam(portNumber, baudRate, dataBits, parity, stopBits);
		}

		#region Properties

		/*======================================================================*/

		public IOSystemType Type
		{
			get { return this.type; }
		}

		/*======================================================================*/

		public int SerialPort
		{
			get { return this.serialPort; }
		}

		/*======================================================================*/

		public IOSystemBaudRates SerialBaud
		{
			get { return this.serialBaud; }
		}

		/*======================================================================*/

		public IOSystemDataBits SerialDataBits
		{
			get { return this.serialDataBits; }
		}

		/*======================================================================*/

		public IOSystemStopBits SerialStopBits
		{
			get { return this.serialStopBits; }
		}

		/*======================================================================*/

		public IOSystemParity SerialParity
		{
			get { return this.serialParity; }
		}

		/*======================================================================*/

		public string SocketHost
		{
			get { return this.socketHost; }
		}

		/*======================================================================*/

		public int SocketPort
		{
			get { return this.socketPort; }
		}

		#endregion

		/*======================================================================*/

		public bool ReadFrom(XElement element, bool throwIfFails)
		{
			var qr = QuickXML.Reader(element);

			try
			{
				// Type is stored before the type-specific tags are read. If a later read throws,
				// the type has already changed while the other fields keep their previous values.
				qr.GetEnumValue<IOSystemType>(element, "Type", true, out this.type);

				switch (this.type)
				{
					case IOSystemType.SerialPort:
						// Each setting is first read into a local and copied into the fields only
						// after every read in this branch has succeeded. A missing or bad tag
						// therefore leaves all the old serial settings in place.
						int serialPort;
						qr.GetIntValue(element, "PortNmr", true, out serialPort);

						IOSystemBaudRates serialBaud;
						qr.GetEnumValue<IOSystemBaudRates>(element, "Baud", true, out serialBaud);

						IOSystemDataBits serialDataBits;
						qr.GetEnumValue<IOSystemDataBits>(element, "DataBits", true, out serialDataBits);

						IOSystemStopBits serialStopBits;
						IOSystemParity serialParity;
						qr.GetEnumValue<IOSystemParity>(element, "Parity", true, out serialParity);
						qr.GetEnumValue<IOSystemStopBits>(element, "StopBits", true, out serialStopBits);

						this.serialPort = serialPort;
						this.serialBaud = serialBaud;
						this.serialDataBits = serialDataBits;
						this.serialStopBits = serialStopBits;
						this.serialParity = serialParity;

						break;

					case IOSystemType.ClientSocket:
						string socketHost;
						qr.GetStringValue(element, "Host", true, out socketHost);

						int socketPort;
						qr.GetIntValue(element, "Port", true, out socketPort);

						this.socketHost = socketHost;
						this.socketPort = socketPort;

						break;

					// None reads nothing more and keeps whatever serial or socket fields this
					// value already held.
					case IOSystemType.None:
						break;
				}
			}
			catch (Exception)
			{
				if (throwIfFails)
					throw;
				else
					return false;
			}

			return true;
		}

		/*======================================================================*/

		public void WriteTo(XElement element)
		{
			var qw = QuickXML.Writer(element);

			qw.AddEnumTag<IOSystemType>(element, "Type", this.type);

			switch (this.type) {
				case IOSystemType.SerialPort:
					qw.AddIntTag(element, "PortNmr", this.serialPort);
					qw.AddEnumTag<IOSystemBaudRates>(element, "Baud", this.serialBaud);
					qw.AddEnumTag<IOSystemDataBits>(element, "DataBits", this.serialDataBits);
					qw.AddEnumTag<IOSystemParity>(element, "Parity", this.serialParity);
					qw.AddEnumTag<IOSystemStopBits>(element, "StopBits", this.serialStopBits);
					break;

				case IOSystemType.ClientSocket:
					qw.AddStringTag(element, "Host", this.socketHost);
					qw.AddIntTag(element, "Port", this.socketPort);
					break;

				case IOSystemType.None:
					break;
            }
        }

		/*======================================================================*/

		public bool IsTheSame(IOSystemParam toCompare)
		{
			if (this.type != toCompare.Type)
				return false;

			switch (this.type) {
				case IOSystemType.None:
					return true;

				case IOSystemType.SerialPort:
					if (this.serialPort != toCompare.SerialPort)
						return false;

					if (this.serialBaud != toCompare.SerialBaud)
						return false;

					if (this.serialDataBits != toCompare.SerialDataBits)
						return false;

					if (this.serialStopBits != toCompare.SerialStopBits)
						return false;

					if (this.serialParity != toCompare.SerialParity)
						return false;

					break;

				case IOSystemType.ClientSocket:
					// The static String.Equals is ordinal and case-sensitive, and it treats two
					// null hosts as equal without throwing.
					if (!String.Equals(this.socketHost, toCompare.SocketHost))
						return false;

					if (this.socketPort != toCompare.SocketPort)
						return false;

					break;
			}

			return true;
		}

		/*======================================================================*/

		public override string ToString()
		{
			var str = new StringBuilder();

			str.Append(Enum.GetName(typeof(IOSystemType), this.type));

			switch (this.type)
			{
				case IOSystemType.SerialPort:
					str.AppendFormat(", COM{0} {1} {2}-{3}-{4}", this.serialPort,
						(int)this.serialBaud, (int)this.serialDataBits, this.serialParity,
						(int)this.serialStopBits);
					break;

				case IOSystemType.ClientSocket:
					str.AppendFormat(", {0}:{1}", this.SocketHost, this.socketPort);
					break;

				case IOSystemType.None:
					break;
			}

			return str.ToString();
		}

		/*======================================================================*/

	}
}
