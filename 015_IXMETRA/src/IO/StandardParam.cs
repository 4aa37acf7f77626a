using System;
using System.IO;
using System.Xml.Serialization;
using System.IO.Ports;
using System.ComponentModel;
using System.Text;

namespace IXMETRA.IO
{
	/// <summary>
	/// StandardParam represents the parameters needed to open any standard 
	/// IO device.
	/// </summary>
	public class StandardParam : MarshalByRefObject, IFlattenable
	{
		#region Public Enumerations
		/// <summary>
		/// The transmission speed of the port in bits per second
		/// </summary>
		public enum BaudRates
		{
			/// <summary>9600 bits per second</summary>
			b9600 = 9600,
			/// <summary>4800 bits per second</summary>
			b4800 = 4800,
			/// <summary>19200 bits per second</summary>
			b19200 = 19200,
			/// <summary>38400 bits per second</summary>
			b38400 = 38400,
			/// <summary>57600 bits per second</summary>
			b57600 = 57600,
			/// <summary>115200 bits per second</summary>
			b115200 = 115200,
			/// <summary>230400 bits per second</summary>
			b230400 = 230400,
		}

		/// <summary>
		/// The data format, the number of bits that is transmitted in each byte
		/// </summary>
		public enum DataBits
		{
			/// <summary>5 bits per byte</summary>
			d5 = 5,
			/// <summary>6 bits per byte</summary>
			d6 = 6,
			/// <summary>7 bits per byte</summary>
			d7 = 7,
			/// <summary>8 bits per byte</summary>
			d8 = 8
		}

		/// <summary>
		/// The type of IO that a format and param represents
		/// </summary>
		public enum IOType
		{
			/// <summary>No input type</summary>
			None,
			/// <summary>A serial (RS232) port</summary>
			SerialPort,
			/// <summary>TCP IP connection (as a client)</summary>
			ClientSocket,
			/// <summary>TCP IP connection (server)</summary>
			ServerSocket,
			/// <summary>UDP IP connection</summary>
			DatagramSocket,
			/// <summary>Read from a .txt file</summary>
			FileReader,
			/// <summary>Write to a .txt file</summary>
			FileWriter,
			/// <summary>Read from a .alf file</summary>
			ALFReader,
			/// <summary>External IO stream </summary>
			External
		}
		#endregion
        
		#region StandardParam IO Member Data
		/// <summary>
		/// The type of IO device
		/// </summary>
		private IOType ioType;

		/// <summary>
		/// The com port on which the serial port is to be found
		/// </summary>
		private Selection comPort;

		/// <summary>
		/// The serial port baud rate
		/// </summary>
		private BaudRates baud;

		/// <summary>
		/// The machine on which the ip port is to be found
		/// </summary>
		[Description("The machine to connect to. Can be dotted decimal e.g. 203.0.113.123 or a name to lookup in the DNS server e.g. www.sample-site.example or workstation1")]
		[DefaultValue("localhost")]
		[Category("Socket Settings")]
		public string Host { get; set; }

		/// <summary>
		/// The port on which the ip port is to be found
		/// </summary>
		[Description("The port number, use a number above 6000 to avoid clashes with well known sockets (e.g. 80 is www)")]
		[DefaultValue(8000)]
		[Category("Socket Settings")]
		public int Port { get; set; }

		/// <summary>
		/// The full path to the first .alf logging file
		/// </summary>
		[Description("The path to the first .alf logging file")]
		[DefaultValue(@"C:\file.txt")]
		[Category("File Settings")]
		public string FilePath;

		/// <summary>
		/// The handle of the .alf logging file data stream
		/// </summary>
		[Description("The handle of the .alf logging file data stream")]
		[Category("File Settings")]
		[DefaultValue(1)]
		public int ALFHandle;
		#endregion

		#region StandardParam Serial Port Member Data
		/// <summary>
		/// The number of data bits per transmitted/recieved byte
		/// </summary>
		private DataBits databits;

		/// <summary>
		/// The parity of the data format. NONE, ODD, EVEN, MARK, SPACE
		/// </summary>
		private Parity parity;

		/// <summary>
		/// The number of stop bits per transmitted/recieved byte
		/// </summary>
		private StopBits stopbits;
		#endregion

		#region StandardParam Constructors and Factory Functions
		/// <summary>
		/// Constructs a param in type IOType.None with all other settings to default
		/// </summary>
		public StandardParam()
		{
			// Init everything
			Init();
			// Set the type and all settings
			SetNone();
		}

		/// <summary>
		/// Constructs a param in type IOType.SerialPort with all remaining settings to default
		/// </summary>
		/// <param name="port">The serial port to use</param>
		/// <param name="baud">The baud rate to use</param>
		/// <param name="dataBits">The number of data bits per transmitted/recieved byte</param>
		/// <param name="parity">The parity of the data format. NONE, ODD, EVEN, MARK, SPACE</param>
		/// <param name="stopBits">The number of stop bits per transmitted/recieved byte</param>
		public StandardParam(int port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			// Init everything
			Init();
			// Set the type and settings
			SetSerialPort(port, baud, dataBits, parity, stopBits);
		}

		/// <summary>
		/// Constructs a param in type IOType.SerialPort with all remaining settings to default
		/// </summary>
		/// <param name="port">The serial port to use</param>
		/// <param name="baud">The baud rate to use</param>
		/// <param name="dataBits">The number of data bits per transmitted/recieved byte</param>
		/// <param name="parity">The parity of the data format. NONE, ODD, EVEN, MARK, SPACE</param>
		/// <param name="stopBits">The number of stop bits per transmitted/recieved byte</param>
		public StandardParam(string port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			// Init everything
			Init();
			// Set the type and settings
			SetSerialPort(port, baud, dataBits, parity, stopBits);
		}

		/// <summary>
		/// Constructs a param in type IOType based on the parameters to default
		/// </summary>
		/// <param name="type">The type of IO device</param>
		/// <param name="host">The machine on which the ip port is to be found</param>
		/// <param name="port">The port on which the ip port is to be found</param>
		public StandardParam(IOType type, string host, int port)
		{
			// Init everything
			Init();
			// Only the three socket types are handled here. Any other type leaves the param as
			// IOType.None, which Init already set.
			switch (type)
			{
				case IOType.ServerSocket:
					SetServerSocket(port);
					break;
				case IOType.ClientSocket:
					SetClientSocket(host,port);
					break;
				case IOType.DatagramSocket:
					SetDatagramSocket(host,port);
					break;
			}
		}

		/// <summary>
		/// Constructs a param as a copy of the specified param
		/// </summary>
		/// <param name="param">The param to copy</param>
		public StandardParam(StandardParam param)
		{
			// Init must run before Copy. Copy compares against and writes through this param's
			// fields, and the com port selection must already exist to take the copied port name.
			Init();
			Copy(param);
		}

		/// <summary>
		/// Clones a copy of this param and returns the copied instance
		/// </summary>
		/// <returns>The copied instance</returns>
		public StandardParam Clone()
		{
			return new StandardParam(this);
		}

		/// <summary>
		/// Constructs a param in type IOType.ClientSocket
		/// </summary>
		/// <param name="host">The machine on which the ip port is to be found</param>
		/// <param name="port">The port on which the ip port is to be found</param>
		public static StandardParam ClientSocket(string host, int port) 
		{
			return new StandardParam(IOType.ClientSocket,host,port);
		}

		/// <summary>
		/// Constructs a param in type IOType.DatagramSocket
		/// </summary>
		/// <param name="host">The machine on which the ip port is to be found</param>
		/// <param name="port">The port on which the ip port is to be found</param>
		public static StandardParam DatagramSocket(string host, int port) 
		{
			return new StandardParam(IOType.DatagramSocket,host,port);
		}

		/// <summary>
		/// Constructs a param in type IOType.ServerSocket
		/// </summary>
		/// <param name="port">The port on which the ip port is to be found</param>
		public static StandardParam ServerSocket(int port) 
		{
			return new StandardParam(IOType.ServerSocket,string.Empty,port);
		}
		#endregion

		#region StandardParam Setup Functions
		/// <summary>
		/// Sets all settings to their defaults
		/// </summary>
		private void Init()
		{
			IoType = IOType.None;
			// The com port selection lists the available ports
			comPort = new Selection(IXMETRA.IO.ComPort.Ports);
			comPort.SetToFirst();
			Baud = BaudRates.b9600;
			Host = "localhost";
			Port = 8000;
			FilePath = @"C:\file.txt";
			ALFHandle = 1;
			TheDataBits = DataBits.d8;
			Parity = Parity.None;
			StopBits = StopBits.One;
		}

		/// <summary>
		/// Sets the param to type IOType.None
		/// </summary>
		public void SetNone()
		{
			IoType = IOType.None;
		}

		/// <summary>
		/// Sets the param to type IOType.SerialPort
		/// </summary>
		/// <param name="port">The number of the serial port to use</param>
		/// <param name="baud">The baud rate to use</param>
		/// <param name="dataBits">The number of data bits per transmitted/recieved byte</param>
		/// <param name="parity">The parity of the data format</param>
		/// <param name="stopBits">The number of stop bits per transmitted/recieved byte</param>
		public void SetSerialPort(int port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			IoType = IOType.SerialPort;
			comPort.Ident = port;
			Baud = baud;
			TheDataBits = dataBits;
			Parity = parity;
			StopBits = stopBits;
		}

		/// <summary>
		/// Sets the param to type IOType.SerialPort
		/// </summary>
		/// <param name="port">The name of the serial port to use</param>
		/// <param name="baud">The baud rate to use</param>
		/// <param name="dataBits">The number of data bits per transmitted/recieved byte</param>
		/// <param name="parity">The parity of the data format</param>
		/// <param name="stopBits">The number of stop bits per transmitted/recieved byte</param>
		public void SetSerialPort(string port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			IoType = IOType.SerialPort;
			comPort.Name = port;
			Baud = baud;
			TheDataBits = dataBits;
			Parity = parity;
			StopBits = stopBits;
		}

		/// <summary>
		/// Sets the param to type IOType.ClientSocket
		/// </summary>
		/// <param name="host">The machine on which the ip port is to be found</param>
		/// <param name="port">The port on which the ip port is to be found</param>
		public void SetClientSocket(string host, int port)
		{
			IoType = IOType.ClientSocket;
			Host = host;
			Port = port;
		}

		/// <summary>
		/// Sets the param to type IOType.DatagramSocket
		/// </summary>
		/// <param name="host">The machine on which the ip port is to be found</param>
		/// <param name="port">The port on which the ip port is to be found</param>
		public void SetDatagramSocket(string host, int port)
		{
			IoType = IOType.DatagramSocket;
			Host = host;
			Port = port;
		}

		/// <summary>
		/// Sets the param to type IOType.ServerSocket
		/// </summary>
		/// <param name="port">The port on which the ip port is to be found</param>
		public void SetServerSocket(int port)
		{
			IoType = IOType.ServerSocket;
			Port = port;
		}

		/// <summary>
		/// Sets the param to type IOType.FileReader
		/// </summary>
		/// <param name="path">The path of the file to read</param>
		public void SetFileReader(string path)
		{
			IoType = IOType.FileReader;
			FilePath = path;
		}

		/// <summary>
		/// Sets the param to type IOType.FileWriter
		/// </summary>
		/// <param name="path">The path of the file to write</param>
		public void SetFileWriter(string path)
		{
			IoType = IOType.FileWriter;
			FilePath = path;
		}

		/// <summary>
		/// Sets the param to type IOType.ALFReader
		/// </summary>
		/// <param name="path">The path to the first .alf logging file</param>
		/// <param name="handle">The handle of the .alf logging file data stream</param>
		public void SetALFReader(string path, int handle)
		{
			IoType = IOType.ALFReader;
			FilePath = path;
			ALFHandle = handle;
		}

		/// <summary>
		/// Sets the param to type IOType.External
		/// </summary>
		public void SetExternal()
		{
			IoType = IOType.External;
		}
		#endregion

		#region StandardParam outer interface

		/// <summary>
		/// Copys the contents of another param to this one.
		/// </summary>
		/// <param name="param">The param to copy to this</param>
		public void Copy(StandardParam param)
		{
			// The difference is measured before any field is overwritten. Updated is then raised
			// once, after every field is set, so subscribers never see a half-copied param. The
			// individual property setters still raise their own change events as each field
			// changes.
			bool newStuff = !IsTheSame(param);

			IoType = param.IoType;
			// The port is copied by name through the ComPort setter. The selection object itself
			// is not shared, so each param keeps its own list of available ports.
			ComPort = param.ComPort;
			Baud = param.Baud;
			Host = param.Host;
			Port = param.Port;
			FilePath = param.FilePath;
			ALFHandle = param.ALFHandle;
			TheDataBits = param.TheDataBits;
			Parity = param.Parity;
			StopBits = param.StopBits;

			if (newStuff)
			{
				OnUpdate();
			}
		}

		/// <summary>
		/// Test if 2 params are the same
		/// </summary>
		/// <param name="one">The first param to test</param>
		/// <param name="two">The second param to test</param>
		/// <returns>True if this is the same</returns>
		public static bool operator == (StandardParam one, StandardParam two)
		{
			// Return test
			if (object.ReferenceEquals(one, null))
				return object.ReferenceEquals(two, null);
			// A null left side was handled above. IsTheSame handles a null right side, so both
			// operators are null-tolerant.
			return one.IsTheSame(two);
		}

		/// <summary>
		/// Test if 2 params are different
		/// </summary>
		/// <param name="one">The first param to test</param>
		/// <param name="two">The second param to test</param>
		/// <returns>True if this is different</returns>
		public static bool operator != (StandardParam one, StandardParam two)
		{
			// Return test
			return !(one == two);
		}

		/// <summary>
		/// Compares this param to another param.
		/// </summary>
		/// <param name="param">The param to compare</param>
		/// <returns>True if the params are the same</returns>
		public bool IsTheSame(StandardParam param)
		{
            // Check if we are testing against ourselves
            if (object.ReferenceEquals(this, param))
                return true;
            // Check nulls
            if (object.ReferenceEquals(this, null))
                return false;
            if (object.ReferenceEquals(param, null))
                return false;
			// Compare based on type
			if (IoType != param.IoType)
				return false;
			// Only the fields that matter for the current type are compared. For example, two
			// ServerSocket params on port 8000 are equal even if their Host values differ.
			switch (IoType)
			{
				case IOType.None:
					return true;
				case IOType.SerialPort:
					return ComPort == param.ComPort && Baud == param.Baud && TheDataBits == param.TheDataBits &&
						Parity == param.Parity && StopBits == param.StopBits;
				case IOType.ClientSocket:
					return Host == param.Host && Port == param.Port;
				case IOType.DatagramSocket:
					return Host == param.Host && Port == param.Port;
				case IOType.ServerSocket:
					return Port == param.Port;
				case IOType.FileReader:
				case IOType.FileWriter:
					return FilePath == param.FilePath;
				case IOType.ALFReader:
					return FilePath == param.FilePath && ALFHandle == param.ALFHandle;
				// External, and any type without a case, is equal only to the same instance, which
				// was caught by the reference check above.
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns a hashcode that unique to this param
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode()
		{
			// The hash mixes only fields that IsTheSame also compares for that type. Params that
			// compare equal therefore hash equal, which Dictionary and HashSet rely on.
			int hash = ioType.GetHashCode();
			
			switch (ioType)
			{
				case IOType.SerialPort:
					hash ^= comPort.Name.GetHashCode();
					hash ^= (int)Baud;
					hash ^= GetDataFormatDesc().GetHashCode();
					break;
				case IOType.ClientSocket:
				case IOType.DatagramSocket:
                    hash ^= Port;
					hash ^= Host.GetHashCode();
					break;
				case IOType.ServerSocket:
                    hash ^= Port;
					break;
				case IOType.FileReader:
				case IOType.FileWriter:
				case IOType.ALFReader:
					hash ^= FilePath.GetHashCode();
					break;
				default:
					break;
			}

			return hash;
		}

		/// <summary>
		/// Override the Object.Equals method
		/// </summary>
		/// <param name="obj">The object to test</param>
		/// <returns>True if this is equal to obj</returns>
		public override bool Equals(object obj)
		{
			try
			{
				StandardParam fp = obj as StandardParam;
				// The cast to StandardParam makes this use the overloaded == rather than a
				// reference test, so a null obj or a non-StandardParam returns false.
				if (fp == (StandardParam)null)
					return false;
				return IsTheSame(fp);
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Returns a short non-formal string description of this format
		/// </summary>
		/// <returns>The description string</returns>
		public override string ToString()
		{
			return ShortDesc; 
		}
	
		/// <summary>
		/// Returns a short non-formal string description of this format
		/// </summary>
		[XmlIgnore]
		public string ShortDesc
		{
			get
			{
				// Types without a case below, such as None, FileReader, FileWriter and External,
				// are described only by their type name.
				string desc = Utility.RemoveCamelCase(IoType.ToString());

				switch (ioType)
				{
					case IOType.SerialPort:
						desc = string.Format("{0} {1} {2}",comPort.Name,(int)Baud,GetDataFormatDesc());
						break;
					case IOType.ClientSocket:
						desc = string.Format("Client {0} {1}",Port,Host);
						break;
					case IOType.ServerSocket:
						desc = string.Format("Server {0}",Port);
						break;
					case IOType.DatagramSocket:
						desc = string.Format("Datagram {0} {1}",Port,Host);
						break;
					case IOType.ALFReader:
						desc = string.Format("ALF Reader ({0})",ALFHandle);
						break;
				}

				return desc;
			}
		}
		#endregion

		#region StandardParam ID Accessors
		/// <summary>
		/// The type of IO device.
		/// </summary>
		[Description("The type of IO device.")]
		[DefaultValue(IOType.None)]
		[Category("Input Type")]
		public IOType IoType
		{
			set
			{
				// Assigning the current value is ignored, so IoTypeChanged fires only on a real
				// change. The other setters below follow the same rule.
				if (ioType == value)
					return;
				ioType = value;
				if (IoTypeChanged != null)
					IoTypeChanged(this,EventArgs.Empty);
			}
			get
			{
				return ioType;
			}
		}
		/// <summary>
		/// Add a form subscriber for changes to the IoType member
		/// </summary>
		public event EventHandler IoTypeChanged;
		#endregion
        
		#region StandardParam Serial Port Accessors
		/// <summary>
		/// The number of the com port on which the serial port is to be found
		/// </summary>
		[XmlIgnore]
		public int ComPortNumber
		{
			set
			{
				// The number and the name address the same selection, so both setters raise the
				// same ComPortChanged event.
				if (comPort.Ident == value)
					return;
				comPort.Ident = value;
				if (ComPortChanged != null)
					ComPortChanged(this, EventArgs.Empty);
			}
			get
			{
				return comPort.Ident;
			}
		}

		/// <summary>
		/// The serial port
		/// </summary>
		[Description("The serial port.")]
		[DefaultValue("COM1")]
		[Category("Serial Port Settings")]
		public string ComPort
		{
			set
			{
				if (comPort.Name == value)
					return;
				comPort.Name = value;
				if (ComPortChanged != null)
					ComPortChanged(this, EventArgs.Empty);
			}
			get
			{
				return comPort.Name;
			}
		}

		/// <summary>
		/// A selection representing the com ports available
		/// </summary>
		[XmlIgnore]
		public Selection ComPortSelector
		{
			get { return comPort; }
		}



		/// <summary>
		/// Add a form subscriber for changes to the ComPort member
		/// </summary>
		public event EventHandler ComPortChanged;

		/// <summary>
		/// The serial port baud rate.
		/// </summary>
		[Description("The serial port baud rate.")]
		[DefaultValue(BaudRates.b9600)]
		[Category("Serial Port Settings")]
		public BaudRates Baud
		{
			set
			{
				if (baud == value)
					return;
				baud = value;
				OnBaudChanged();
			}
			get
			{
				return baud;
			}
		}

		/// <summary>
		/// Raises the BaudChanged event
		/// </summary>
		public virtual void OnBaudChanged()
		{
			if (BaudChanged != null)
				BaudChanged(this,EventArgs.Empty);
		}
		/// <summary>
		/// Add a form subscriber for changes to the Baud member
		/// </summary>
		public event EventHandler BaudChanged;

		#endregion

		#region StandardParam Serial Port Data Format Accessors
		/// <summary>
		/// The number of data bits per transmitted/recieved byte.
		/// </summary>
		[Description("The number of data bits per transmitted/recieved byte.")]
		[DefaultValue(DataBits.d8)]
		[Category("Data Format")]
		public DataBits TheDataBits
		{
			set
			{
				if (databits == value)
					return;
				databits = value;
				OnDataBitsChanged();
			}
			get
			{
				return databits;
			}
		}

		/// <summary>
		/// Raises the TheDataBitsChanged event
		/// </summary>
		public virtual void OnDataBitsChanged()
		{
			if (TheDataBitsChanged != null)
				TheDataBitsChanged(this,EventArgs.Empty);
		}
		/// <summary>
		/// Add a form subscriber for changes to the TheDataBits member
		/// </summary>
		public event EventHandler TheDataBitsChanged;
		
		/// <summary>
		/// The parity of the data format. NONE, ODD, EVEN, MARK, SPACE.
		/// </summary>
		[Description("The parity of the data format. NONE, ODD, EVEN, MARK, SPACE.")]
		[DefaultValue(Parity.None)]
		[Category("Data Format")]
		public Parity Parity
		{
			set
			{
				if (parity == value)
					return;
				parity = value;
				OnParityChanged();
			}
			get
			{
				return parity;
			}
		}

		/// <summary>
		/// Raises the ParityChanged event
		/// </summary>
		public virtual void OnParityChanged()
		{
			if (ParityChanged != null)
				ParityChanged(this,EventArgs.Empty);
		}
		/// <summary>
		/// Add a form subscriber for changes to the Parity member
		/// </summary>
		public event EventHandler ParityChanged;
		
		/// <summary>
		/// The number of stop bits per transmitted/recieved byte.
		/// </summary>
		[Description("The number of stop bits per transmitted/recieved byte.")]
		[DefaultValue(StopBits.One)]
		[Category("Data Format")]
		public StopBits StopBits
		{
			set
			{
				if (stopbits == value)
					return;
				stopbits = value;
				OnStopBitsChanged();
			}
			get
			{
				return stopbits;
			}
		}

		/// <summary>
		/// Raises the StopBitsChanged event
		/// </summary>
		public virtual void OnStopBitsChanged()
		{
			if (StopBitsChanged != null)
				StopBitsChanged(this,EventArgs.Empty);
		}
		/// <summary>
		/// Add a form subscriber for changes to the StopBits member
		/// </summary>
		public event EventHandler StopBitsChanged;
		#endregion

		#region StandardParam Event handlers
		/// <summary>
		/// Add a form or a stream subscriber for changes to any member
		/// </summary>
		public event EventHandler Updated;

		/// <summary>
		/// Raises the Updated event
		/// </summary>
		public virtual void OnUpdate()
		{
			if (Updated != null)
				Updated(this,EventArgs.Empty);
		}
		#endregion

		#region StandardParam internal functions
		/// <summary>
		/// Returns a string describing the serial port data format
		/// </summary>
		/// <returns></returns>
		private string GetDataFormatDesc()
		{
			StringBuilder text = new StringBuilder();

			// The data bits
			text.AppendFormat("{0}",(int)TheDataBits);
			
			// The parity bits
			text.AppendFormat("-{0}",Parity.ToString().ToUpper()[0]);

			// The stop bits
			text.Append("-");
			switch (StopBits)
			{
				case StopBits.None:
					text.Append("0");
					break;
				case StopBits.One:
					text.Append("1");
					break;
				case StopBits.Two:
					text.Append("2");
					break;
				case StopBits.OnePointFive:
					text.Append("1.5");
					break;
			}

			return text.ToString();
		}

		/// <summary>
		/// Returns the number of bytes required to store this data block
		/// <remarks>Does not include the block header byte</remarks>
		/// </summary>
		public int BytesRequired
		{
			get
			{
				// The 2 bytes are the 16-bit type code that WriteTo always writes first. For
				// example, a ClientSocket with host "localhost" gives 2 + 4 + 9 + 2 = 17.
				int bytes = 2;

				switch (ioType)
				{
					case IOType.SerialPort:
						bytes += 4 + 2;
						break;
					case IOType.ClientSocket:
						bytes += 4 + Host.Length + 2;
						break;
					case IOType.ServerSocket:
						bytes += 2;
						break;
					case IOType.DatagramSocket:
						bytes += 4 + Host.Length + 2;
						break;
					case IOType.FileReader:
						bytes += 4 + FilePath.Length;
						break;
					case IOType.FileWriter:
						bytes += 4 + FilePath.Length;
						break;
					case IOType.ALFReader:
						bytes += 4 + FilePath.Length + 4;
						break;
				}

				return bytes;
			}
		}

		/// <summary>
		/// Decodes a byte array into this data block
		/// </summary>
		/// <param name="bytes">The stream of bytes to decode</param>
		/// <returns>True if read correctly</returns>
		public bool Decode(Bytes bytes) 
		{
			Stream stream = new BytesReader(bytes);
            // Decode and Encode must use the same byte order, or multi-byte fields such as the
            // port and baud rate would be read back swapped.
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		/// <summary>
		/// Encodes this data block as a byte array
		/// </summary>
		/// <returns>The encoded byte array</returns>
		public Bytes Encode() 
		{
			Bytes bytes = new Bytes();
			// BytesRequired is used only as the starting capacity here. The real length is
			// whatever WriteTo writes.
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}
		#endregion

		#region StandardParam Read and Write Functions
		/// <summary>
		/// Recieves a param from a stream
		/// </summary>
		/// <param name="reader">The reader to use to recieve the param</param>
		/// <returns>True if recived correctly</returns>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// The type is read as 16 bits, matching the short that WriteTo writes. None,
				// External and unknown codes read nothing more, leave the param unchanged and
				// return true.
				int type = reader.ReadInt16();

				switch ((IOType)type)
				{
					case IOType.SerialPort:
					{
						// The com port number travels as one byte, so only port numbers 0 to 255
						// survive a round trip.
						int port = reader.ReadByte();
						// The baud rate travels as 16 bits, so rates above 65535 arrive as their
						// low 16 bits and are matched back to the defined rate here.
						int rawBaud = reader.ReadUInt16();
						BaudRates baud = (BaudRates)rawBaud;
						foreach (BaudRates rate in Enum.GetValues(typeof(BaudRates)))
							if ((UInt16)(int)rate == rawBaud)
								baud = rate;
						DataBits dataBits = (DataBits)reader.ReadByte();
						Parity par = (Parity)reader.ReadByte();
						StopBits stop = (StopBits)reader.ReadByte();

						// Every field is read before any setter runs. If the stream ends part way
						// through a record, the catch returns false and this param is left as it
						// was.
						SetSerialPort(port,baud,dataBits,par,stop);
						break;
					}
					case IOType.ClientSocket:
					{
						string host = reader.ReadString();
						// Socket ports travel as 16 bits unsigned, so values outside 0 to 65535 do
						// not come back unchanged.
						int port = reader.ReadUInt16();

						SetClientSocket(host,port);
						break; 
					}
					case IOType.ServerSocket:
					{
						int port = reader.ReadUInt16();

						SetServerSocket(port);
						break;
					}
					case IOType.DatagramSocket:
					{
						string host = reader.ReadString();
						int port = reader.ReadUInt16();

						SetDatagramSocket(host,port);
						break;
					}
					case IOType.FileReader:
					{
						string filePath = reader.ReadString();

						SetFileReader(filePath);
						break;
					}
					case IOType.FileWriter:
					{
						string filePath = reader.ReadString();

						SetFileWriter(filePath);
						break;
					}
					case IOType.ALFReader:
					{
						string filePath = reader.ReadString();
						int alfHandle = reader.ReadInt32();

						SetALFReader(filePath,alfHandle);
						break;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sends this param down a stream
		/// </summary>
		/// <param name="writer">The writer to use to send the param</param>
		public void WriteTo(BinaryWriter writer)
		{
			// The field order in each case must match ReadFrom exactly, because the record carries
			// no field tags or lengths apart from the string prefixes that BinaryWriter adds.
			writer.Write((short)(int)ioType);

			switch (ioType)
			{
				default:
					break;
				case IOType.SerialPort:
					writer.Write((byte)ComPortNumber);
					writer.Write((UInt16)(int)Baud);
					writer.Write((byte)(int)databits);
					writer.Write((byte)(int)Parity);
					writer.Write((byte)(int)StopBits);
					break;
				case IOType.ClientSocket:
					writer.Write(Host);
					writer.Write((UInt16)Port);
					break;
				case IOType.ServerSocket:
					writer.Write((UInt16)Port);
					break;
				case IOType.DatagramSocket:
					writer.Write(Host);
					writer.Write((UInt16)Port);
					break;
				case IOType.FileReader:
					writer.Write(FilePath);
					break;
				case IOType.FileWriter:
					writer.Write(FilePath);
					break;
				case IOType.ALFReader:
					writer.Write(FilePath);
					writer.Write(ALFHandle);
					break;
			}
		}
		#endregion
	}
}
