/*
 * Manages two kinds of I/O channel: debug socket channels and serial ports. DebugChannel keeps one
 * static TimerThread and a list of ServerSocketDevice objects keyed by ident. Open creates the
 * thread on first use and then the channel. Send hands bytes to that thread's timer, and Close or
 * CloseAll unregister and close channels. ComPort and its nested PortInfo hold the system's serial
 * port names sorted by number; the converters let a property grid turn text into ComPort, ComBaud
 * and ComHandshake values, grouped in ComParam. ComDevice drives one SerialPort from repeated
 * Cycle calls: it opens asynchronously, retries after a pause, queues sends onto a worker and
 * drains received bytes.
 */
namespace IXMETRA.IO
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;

    #region DebugChannel
    /// <summary>
    /// Static registry of debug socket channels, one per ident, all driven by a single shared
    /// TimerThread; Open must run before Send, AddInput or RemoveInput can find a channel, because
    /// only Open asks GetChannel to create one.
    /// </summary>
    public class DebugChannel
    {
        /// <summary>
        /// Created by the first Open and set back to null by CloseAll; each channel's EventCycle is
        /// registered on its timer, and Send routes writes through that timer.
        /// </summary>
        static TimerThread thread;
        /// <summary>
        /// Null until the first Open; entries are matched by their Port, which is compared against
        /// the ident passed in.
        /// </summary>
        static List<ServerSocketDevice> channels;

        /// <summary>
        /// Repeating Open with the same ident finds the existing channel and creates nothing new;
        /// if any step throws, the call ends quietly and later Send calls simply find no channel.
        /// </summary>
        public static void Open(int ident)
        {
            try
            {
                if (thread == null)
                {
                    // The thread must exist before GetChannel creates a channel, because
                    // GetChannel registers the new channel's EventCycle on thread.TheTimer.
                    thread = new TimerThread("DebugChannel", 19934, 10);
                    thread.Start();
                }
                GetChannel(ident, true);
            }
            catch (Exception ex)
            {
            }
        }
        public static void SendLine(int ident, string text)
        {
            Send(ident, text + "\r\n");
        }
        /// <summary>
        /// Text goes out only on a channel that Open already created; for an unknown ident the call
        /// returns without effect. The channel's SendBytes is not invoked here but passed with the
        /// bytes to the shared timer's Call.
        /// </summary>
        public static void Send(int ident, string text)
        {
            try
            {
                ServerSocketDevice channel = GetChannel(ident, false);
                if (channel == null) return;
                Bytes bytes = new Bytes();
                bytes.Add(text);
                thread.TheTimer.Call<Bytes>(channel.SendBytes,bytes);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Subscribes the handler to the channel's OnBytes; if the ident was never opened there is
        /// no channel and the handler is not attached, so call Open first.
        /// </summary>
        public static void AddInput(int ident, BytesHandler onBytes)
        {
            ServerSocketDevice channel = GetChannel(ident, false);
            if (channel == null) return;
            channel.OnBytes += onBytes;
        }
        public static void RemoveInput(int ident, BytesHandler onBytes)
        {
            ServerSocketDevice channel = GetChannel(ident, false);
            if (channel == null) return;
            channel.OnBytes -= onBytes;
        }
        /// <summary>
        /// The channel's EventCycle is removed from the timer before the device is closed, so the
        /// timer stops cycling it first, and only then is it dropped from the list. The shared
        /// thread keeps running even when the list becomes empty; only CloseAll stops it.
        /// </summary>
        public static void Close(int ident)
        {
            try
            {
                ServerSocketDevice channel = GetChannel(ident, false);
                if (channel == null) return;
                thread.TheTimer.Remove(channel.EventCycle);
                channel.Close();
                channels.Remove(channel);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Closes every channel, then stops and joins the thread and nulls both statics, so a later
        /// Open starts again with a new thread. Returns at once when no Open ever created the list.
        /// </summary>
        public static void CloseAll()
        {
            try
            {
                if (channels == null) return;
                foreach (ServerSocketDevice channel in channels)
                {
                    thread.TheTimer.Remove(channel.EventCycle);
                    channel.Close();
                }
                channels.Clear();
                channels = null;
                thread.Stop();
                thread.Join();
                thread = null;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Linear search by Port. With create false it never allocates, returning null for an
        /// unknown ident or before the first Open. With create true it makes the list on demand,
        /// builds a ServerSocketDevice from ident, registers its EventCycle on the shared timer and
        /// stores it. Example: Open(5000) twice yields one channel, because the second search finds
        /// Port 5000.
        /// </summary>
        static ServerSocketDevice GetChannel(int ident, bool create)
        {
            if (channels == null)
            {
                if (!create) return null;
                channels = new List<ServerSocketDevice>();
            }
            foreach (ServerSocketDevice channel in channels)
            {
                if (channel.Port == ident) return channel;
            }
            if (create)
            {
                ServerSocketDevice newChannel = new ServerSocketDevice(ident);
                thread.TheTimer.AddCycle(newChannel.EventCycle);
                channels.Add(newChannel);
                return newChannel;
            }
            return null;
        }
    }
    #endregion

    #region ComPort
    /// <summary>
    /// Identifies a serial port by number plus a display name; the name is the matching entry's
    /// Proxy in the shared Ports list, or "COM" plus the number when the list has no such port.
    /// </summary>
    public class ComPort
    {
        #region PortInfo
        /// <summary>
        /// Snapshot of the machine's serial port names, held sorted by port number, with names that
        /// ParseCom rejects left out. As a Selection.ISource it exposes each entry by index, giving
        /// the port number as ident and UseName as display name.
        /// </summary>
        public class PortInfo : Selection.ISource
        {
            #region Port
            /// <summary>
            /// One listed port. Proxy starts equal to the system name and serves as the display and
            /// lookup alias; IsHidden keeps the entry out of the Names array built by UpdateNames
            /// but not out of index lookups.
            /// </summary>
            public class Port
            {
                public string Proxy;
                public bool IsHidden;
                private string name;
                private int portNo;
                public Port(string _name)
                {
                    name = _name;
                    // Only names that already passed ParseCom in OrderedAdd reach this
                    // constructor, so PortNo is never negative for a listed port.
                    portNo = ComPort.ParseCom(name);
                    IsHidden = false;
                    Proxy = name;
                }
                public string Name
                {
                    get { return name; }
                }
                public int PortNo
                {
                    get { return portNo; }
                }

                /// <summary>
                /// Falls back to the system Name when Proxy has been set to null or empty.
                /// </summary>
                public string UseName
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(Proxy)) return Proxy;
                        return Name;
                    }
                }
            }
            #endregion
            List<Port> ports;
            /// <summary>
            /// Holds the raw system names right after GetPortNames, then is replaced by UpdateNames
            /// with the Proxy of each visible port in sorted order.
            /// </summary>
            string[] names;
            public PortInfo()
            {
                ports = new List<Port>();
                Refresh();
            }
            /// <summary>
            /// Rebuilds the list from scratch, so Proxy or IsHidden values set on earlier Port
            /// objects do not carry over. The steps depend on each other: names is read, used to
            /// rebuild ports, then overwritten by UpdateNames.
            /// </summary>
            public void Refresh()
            {
                names = System.IO.Ports.SerialPort.GetPortNames();
                ports.Clear();
                int nmr = names.Length;
                for (int index = 0; index < nmr; index++)
                {
                    OrderedAdd(names[index]);
                }
                UpdateNames();
            }
            public int Count
            {
                get { return ports.Count; }
            }
            public Port this[int i]
            {
                get { return ports[i]; }
            }
            /// <summary>
            /// Returns the list index, not the port number, or -1 when absent; with duplicate
            /// numbers the first in sorted order wins.
            /// </summary>
            public int FindPort(int portNo)
            {
                int nmr = ports.Count;
                for (int index = 0; index < nmr; index++)
                {
                    if (ports[index].PortNo == portNo) return index;
                }
                return -1;
            }
            /// <summary>
            /// Matches against Proxy over the whole list first and only then against Name, so an
            /// alias equal to another port's system name takes precedence. Comparison is exact and
            /// case-sensitive, unlike ParseCom. Example: if COM3 carries Proxy "COM4" and COM4
            /// exists, "COM4" returns COM3's index.
            /// </summary>
            public int FindPort(string text)
            {
                int nmr = ports.Count;
                for (int index = 0; index < nmr; index++)
                {
                    if (ports[index].Proxy == text) return index;
                }
                for (int index = 0; index < nmr; index++)
                {
                    if (ports[index].Name == text) return index;
                }
                return -1;
            }
            /// <summary>
            /// Turns text into a port number only through FindPort, giving -1 when neither a Proxy
            /// nor a Name matches; plain "COMx" text for an unlisted port is not parsed here,
            /// whereas ComPort.Parse does parse it.
            /// </summary>
            public int FindPortNumber(string text)
            {
                int index = FindPort(text);
                if (index < 0) return -1;
                return ports[index].PortNo;
            }

            #region ISource
            /// <summary>
            /// Counts every entry, hidden or not, matching Count and the indexer.
            /// </summary>
            public int NmrItem
            {
                get { return ports.Count; }
            }

            public virtual int GetIdent(int index)
            {
                return ports[index].PortNo;
            }
            public virtual string GetName(int index)
            {
                return ports[index].UseName;
            }
            public string[] Names
            {
                get { return names;  }
            }
            /// <summary>
            /// Two passes: NmrAvailable sizes the array, then visible ports fill it in list order,
            /// so Names is sorted by port number. It runs only from Refresh, right after every Port
            /// is rebuilt with IsHidden false, so at that point Names holds one Proxy per parsed
            /// port.
            /// </summary>
            void UpdateNames()
            {
                int number = NmrAvailable();
                names = new String[number];
                int index = 0;
                int nmr = ports.Count;
                for (int i = 0; i < nmr; i++)
                {
                    Port port = ports[i];
                    if (!port.IsHidden)
                    {
                        names[index++] = port.Proxy;
                    }
                }
            }
            int NmrAvailable()
            {
                int count = 0;
                foreach (Port port in ports)
                {
                    if (!port.IsHidden) count++;
                }
                return count;
            }
            #endregion
            #region Private Methods
            /// <summary>
            /// Insertion by port number: the new entry goes before the first entry with a larger
            /// number, so equal numbers keep arrival order. Example: names COM10, COM2, COM3 end as
            /// 2, 3, 10, whatever order GetPortNames gave them in. Names ParseCom rejects are
            /// skipped.
            /// </summary>
            void OrderedAdd(string name)
            {
                int portNo = ComPort.ParseCom(name);
                if (portNo < 0) return;
                int nmr = ports.Count;
                for (int index = 0; index < nmr; index++)
                {
                    if (portNo < ports[index].PortNo)
                    {
                        ports.Insert(index, new Port(name));
                        return;
                    }
                }
                ports.Add(new Port(name));
            }
            #endregion
        } // end PortList
        #endregion

        private int portNo;
        private string name;

        public ComPort()
        {
            portNo = 0;
            SetPort(1);        
        }
        public ComPort(int _portNo)
        {
            portNo = 0;
            SetPort(_portNo);        
        }

        /// <summary>
        /// Looks the number up in the shared Ports snapshot; a listed port takes its Proxy as name,
        /// an unlisted one gets "COM" plus the number. Example: SetPort(4) with no COM4 listed
        /// gives name "COM4".
        /// </summary>
        void SetPort(int _portNo)
        {
            portNo = _portNo;
            int index = Ports.FindPort(portNo);
            if (index < 0)
            {
                name = "COM" + portNo.ToString();
            }
            else
            {
                name = Ports[index].Proxy;
            }
        }
        public string Name
        {
            get { return name; }
        }
        public int PortNo
        {
            get { return portNo; }
        }
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Tries a listed Proxy or Name first, taking number and Proxy from that entry. Failing
        /// that, it accepts any text ParseCom can read and keeps the text itself, in its own
        /// casing, as the name. Returns null when neither works, which StandardConverter turns into
        /// an ArgumentException. Example: "com12" with no COM12 listed gives PortNo 12 and Name
        /// "com12".
        /// </summary>
        public static ComPort Parse(string text)
        {
            int index = Ports.FindPort(text);
            // The parameterless constructor runs SetPort(1), so both fields are overwritten on the
            // path below.
            ComPort port = new ComPort();
            if (index >= 0)
            {
                port.portNo = Ports[index].PortNo;
                port.name = Ports[index].Proxy;
                return port;
            }
            int portNo = ParseCom(text);
            if (portNo < 0) return null;
            port = new ComPort();
            port.portNo = portNo;
            port.name = text;
            return port;
        }

        /// <summary>
        /// Finds the first digit, requires the three characters before it to be COM in any case,
        /// and parses everything from that digit to the end; -1 means rejected. Examples: "COM3"
        /// gives 3, "xcom12" gives 12, "COM3a" gives -1 because "3a" is not an integer, and "COM"
        /// gives -1 because it has no digit.
        /// </summary>
        static int ParseCom(string text)
        {
            char[] numbers = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
            int index = text.IndexOfAny(numbers);
            if (index < 0) return -1;
            if (index < 3) return -1;
            string comStr = text.Substring(index - 3, 3);
            if (string.Compare(comStr, "COM", true) != 0) return -1;
            int portNo = -1;
            if (!int.TryParse(text.Substring(index), out portNo))
            {
                return -1;
            }
            return portNo;
        }
        /// <summary>
        /// Built when the type is first used, from one call to GetPortNames; ports attached later
        /// appear only after Refresh is called on it.
        /// </summary>
        public static PortInfo Ports = new PortInfo();

    }

    #region StandardConverter
    /// <summary>
    /// Property-grid converter: strings become T through the virtual ParseText, T becomes a string
    /// through ToString, and every other case goes to a fresh plain TypeConverter. Subclasses
    /// supply ParseText, an optional GetFormatDesc hint for error messages, and a drop-down list
    /// through SetStandardValues.
    /// </summary>
    public class StandardConverter<T>:TypeConverter
    {
        public StandardConverter()
        {
            // GetStandardValuesExclusive returns this flag as-is; in TypeConverter terms true
            // marks the standard values as an exclusive list.
            allowEdit = true;

        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(T)) return true;
            TypeConverter baseConverter = new TypeConverter();
            return baseConverter.CanConvertTo(context, destinationType);
        }
        /// <summary>
        /// Only T to string is handled here; a null value fails the IsInstanceOfType test and goes
        /// to the base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && typeof(T).IsInstanceOfType(value))
            {
                return ((T)value).ToString();
            }
            TypeConverter baseConverter = new TypeConverter();
            return baseConverter.ConvertTo(context, culture, value, destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) return true;
            TypeConverter baseConverter = new TypeConverter();
            return baseConverter.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// A null from ParseText becomes an ArgumentException naming the text and target type,
        /// followed by the format hint on a new line when GetFormatDesc gives one. Example: "COMX"
        /// for ComPort, with no such proxy, yields "Cannot Convert 'COMX' to ComPort" plus the COMx
        /// hint.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (typeof(string).IsInstanceOfType(value))
            {
                string text = (string)value;
                T instance = ParseText(text);
                if (instance == null)
                {
                    string msg = "Cannot Convert '" + text + "' to " + typeof(T).Name;

                    string descr = GetFormatDesc();
                    if (!string.IsNullOrEmpty(descr))
                    {
                        msg = msg + "\r\n" + descr;
                    }
                    throw new ArgumentException(msg);
                }
                return instance;
            }
            TypeConverter baseConverter = new TypeConverter();
            return baseConverter.ConvertFrom(context, culture, value);
        }
        bool allowEdit;
        /// <summary>
        /// Null until SetStandardValues runs, which is what GetStandardValuesSupported reports.
        /// </summary>
        TypeConverter.StandardValuesCollection standardValues;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return allowEdit;
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return (standardValues != null);
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return standardValues;
        }
        /// <summary>
        /// For a reference type T this returns null, so every string conversion fails unless a
        /// subclass overrides it.
        /// </summary>
        public virtual T ParseText(string text)
        {
            return default(T);
        }
        public virtual string GetFormatDesc()
        {
            return null;
        }
        public void SetStandardValues(System.Collections.ICollection collection)
        {
            SetStandardValues(collection, true);
        }
        /// <summary>
        /// The one-argument overload passes true, which GetStandardValuesExclusive then reports.
        /// </summary>
        public void SetStandardValues(System.Collections.ICollection collection, bool _allowEdit)
        {
            allowEdit = _allowEdit;
            standardValues = new TypeConverter.StandardValuesCollection(collection);
        }
    }
    #endregion
    /// <summary>
    /// Offers the Names array that ComPort.Ports holds when this converter is constructed as the
    /// drop-down list, and parses typed text with ComPort.Parse.
    /// </summary>
    public class ComPortConverter : StandardConverter<ComPort>
    {
        #region Constructor
        public ComPortConverter()
        {
            SetStandardValues(ComPort.Ports.Names);
        }
        #endregion

        public override ComPort ParseText(string text)
        {
            return ComPort.Parse(text);
        }

        public override string GetFormatDesc()
        {
            return "   The string must be 'COMx' where x is an integer greater than 0\r\n   OR one of the configured proxies.";
        }
    }
    /// <summary>
    /// Two independent flags whose ToString and Parse use the same four exact strings, so a value
    /// round-trips through text; Parse is case-sensitive and returns null for any other string.
    /// </summary>
    public class ComHandshake
    {
        bool xOnXOff;
        bool requestToSend;
        public ComHandshake()
        {
            xOnXOff = false;
            requestToSend = false;
        }
        ComHandshake(bool xonxoff, bool rts)
        {
            xOnXOff = xonxoff;
            requestToSend = rts;
        }
        [System.ComponentModel.DefaultValue(false)]
        public bool XOnXOff
        {
            get { return xOnXOff; }
            set { xOnXOff = value; }
        }
        [System.ComponentModel.DefaultValue(false)]
        public bool RequestToSend
        {
            get { return requestToSend; }
            set { requestToSend = value; }
        }
        public override string ToString()
        {
            if (XOnXOff)
            {
                if (RequestToSend) return "XON/XOFF + RTS";
                return "XON/XOFF";
            }
            if (RequestToSend) return "RTS";
            return "None";
        }
        public static ComHandshake Parse(string text)
        {
            if (text == "XON/XOFF + RTS") return new ComHandshake(true, true);
            if (text == "XON/XOFF") return new ComHandshake(true, false);
            if (text == "RTS") return new ComHandshake(false, true);
            if (text == "None") return new ComHandshake(false, false);
            return null;
        }
    }

    /// <summary>
    /// Same string round trip as StandardConverter but built on ExpandableObjectConverter, so the
    /// grid can also expand a handshake into its two boolean properties.
    /// </summary>
    public class ComHandshakeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(ComHandshake)) return true;
            ExpandableObjectConverter baseConverter = new ExpandableObjectConverter();
            return baseConverter.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && typeof(ComHandshake).IsInstanceOfType(value))
            {
                ComHandshake handshake = (ComHandshake)value;
                return handshake.ToString();
            }
            ExpandableObjectConverter baseConverter = new ExpandableObjectConverter();
            return baseConverter.ConvertTo(context, culture, value, destinationType);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) return true;
            ExpandableObjectConverter baseConverter = new ExpandableObjectConverter();
            return baseConverter.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// Unlike StandardConverter, the error for unknown text carries no format hint.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (typeof(string).IsInstanceOfType(value))
            {
                string text = (string)value;
                ComHandshake handshake = ComHandshake.Parse(text);
                if (handshake == null)
                {
                    throw new ArgumentException("Cannot Convert '" + text + "' to ComHandshake");
                }
                return handshake;
            }
            ExpandableObjectConverter baseConverter = new ExpandableObjectConverter();
            return baseConverter.ConvertFrom(context, culture, value);
        }
    }
    public class ComBaud
    {
        public static int[] Standard = new int[] { 
                300, 
                600,
                900, 
                1200,  
                2400, 
                4800, 
                9600, 
                19200, 
                38400, 
                57600, 
                115200, 
                230400
        };
        int rate;
        public ComBaud()
        {
            rate = 9600;
        }
        public ComBaud(int _rate)
        {
            rate = _rate;
        }
        public override string ToString()
        {
            return rate.ToString();
        }
        public int Rate
        {
            get { return rate; }
        }

    }
    public class ComBaudConverter : StandardConverter<ComBaud>
    {
        public ComBaudConverter()
        {
             SetStandardValues(ComBaud.Standard);
        }
        /// <summary>
        /// Any integer of at least 300 is accepted, not only the Standard entries; e.g. "250000"
        /// gives a ComBaud of 250000, while "299" or "9k6" give null and thus the format error.
        /// </summary>
        public override ComBaud ParseText(string text)
        {
            int rate;
            if (!int.TryParse(text, out rate)) return null;
            if (rate < 300) return null;
            return new ComBaud(rate);
        }
        public override string GetFormatDesc()
        {
            return "   The baud rate must be an integer greater than or equal to 300";
        }
    }
    /// <summary>
    /// Constructor defaults match the DefaultValue attributes: 9600 baud, 8 data bits, no parity,
    /// one stop bit, no handshake, port 1.
    /// </summary>
    public class ComParam
    {
        [TypeConverter(typeof(ComPortConverter))]
        public ComPort ComPort;
        [TypeConverter(typeof(ComBaudConverter))]
        [System.ComponentModel.Description("The baud rate of the serial port. Roughly equivalent to bits per second.")]
        [System.ComponentModel.Category("Data Format")]
        public ComBaud Baud;
        [System.ComponentModel.DefaultValue(8)]
        [System.ComponentModel.Category("Data Format")]
        [System.ComponentModel.Description("The number of data bits per transmitted/recieved byte.")]
        public int DataBits;
        [System.ComponentModel.DefaultValue(Parity.None)]
        [System.ComponentModel.Category("Data Format")]
        [System.ComponentModel.Description("The parity of the data format. NONE, ODD, EVEN, MARK, SPACE.")]
        public Parity Parity;
        [System.ComponentModel.DefaultValue(StopBits.One)]
        [System.ComponentModel.Category("Data Format")]
        [System.ComponentModel.Description("The number of stop bits per transmitted/recieved byte.")]
        public StopBits StopBits;
        [TypeConverter(typeof(ComHandshakeConverter))]
        public ComHandshake Handshake;
        public ComParam()
        {
            ComPort = new ComPort();
            Baud = new ComBaud(9600);
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = new ComHandshake();
        }
    }

    /// <summary>
    /// Serial device driven by repeated Cycle calls. Opening happens off the calling thread: Open
    /// moves through Waiting, Opening, CompletedOpen, then Open or Suspended, and a failed attempt
    /// retries after more than 10 s. isSending keeps one write at a time, with bytes that arrive
    /// during a write collected in sendBuffer and flushed as one block.
    /// </summary>
    public class ComDevice : Device
    {
        int portNo;
        int baud;
        /// <summary>
        /// Written by PerformOpen on a worker and read by Open on the polling thread; CompletedOpen
        /// is the hand-off value between them.
        /// </summary>
        ComOpenState openState;
        bool isOpen;
        SerialPort port;
        /// <summary>
        /// Timer.AgeMS at the moment an open attempt failed; Suspended measures its wait from here.
        /// </summary>
        double msSuspend;
        /// <summary>
        /// The block currently being written; a fresh copy each time, so the caller's Bytes and
        /// sendBuffer can change during the write.
        /// </summary>
        Bytes asyncBuffer;
        Bytes sendBuffer;
        /// <summary>
        /// Set before a write is queued and cleared by PerformSendBytes once the write returns or
        /// throws.
        /// </summary>
        bool isSending;
        public ComDevice(int _portNo, int _baud)
        {
            portNo = _portNo;
            baud = _baud;           
            isOpen = false;
            openState = ComOpenState.Waiting;
            sendBuffer = new Bytes();
            sendBuffer.Capacity = 1024;
            asyncBuffer = new Bytes();
            asyncBuffer.Capacity = 1024;
            isSending = false;
            string name = "COM" + portNo.ToString();
            // The SerialPort is only created here; PerformOpen opens it later, so constructing a
            // ComDevice does not open the port.
            port = new SerialPort(name,baud,Parity.None,8,StopBits.One);
        }

        public ComDevice(int _portNo, int _baud, 
            int databits, Parity parity, StopBits stopBits)
        {
            portNo = _portNo;
            baud = _baud;
            isOpen = false;
            openState = ComOpenState.Waiting;
            sendBuffer = new Bytes();
            sendBuffer.Capacity = 1024;
            asyncBuffer = new Bytes();
            asyncBuffer.Capacity = 1024;
            isSending = false;
            string name = "COM" + portNo.ToString();
            port = new SerialPort(name,baud,parity,databits,stopBits);
        }

        /// <summary>
        /// OnIsOpenChanged fires only when the port had reached isOpen true, so closing a device
        /// that never opened raises no change event.
        /// </summary>
        public override void Close()
        {
            if (port != null)
            {
                port.Close();
                port = null;
            }
            if (isOpen)
            {
                isOpen = false;
                openState = ComOpenState.Waiting;
                OnIsOpenChanged();
            }
            base.Close();
        }
        /// <summary>
        /// Three cases: a write in progress queues the bytes; an idle writer with leftovers appends
        /// and flushes everything as one block, keeping order; otherwise a copy goes straight out.
        /// Bytes are dropped while the port is not open, and EchoSendBytes runs for every call that
        /// passes that check, queued or sent.
        /// </summary>
        public override void SendBytes(Bytes bytes)
        {
            if (disposed) throw new ObjectDisposedException(this.GetType().ToString());
            if (!isOpen || bytes == null) return;
            if (isSending)
            {
                sendBuffer.Add(bytes);
            }
            else if (sendBuffer.Length > 0)
            {

                // When data is already waiting, the new bytes join it and the whole queue goes
                // out in order.
                sendBuffer.Add(bytes);
                SendBufferedBytes();
            }
            else
            {
                asyncBuffer = bytes.Clone();                
                QueueSendBytes(asyncBuffer);
            }
            EchoSendBytes(bytes);
        }
        /// <summary>
        /// Moves the whole queue into asyncBuffer and empties sendBuffer before queueing, so bytes
        /// added during the write start a new queue. Example: 10 queued bytes plus 5 new ones are
        /// written as one 15-byte block.
        /// </summary>
        void SendBufferedBytes()
        {
            if (sendBuffer.Length <= 0) return;
            isSending = true;
            asyncBuffer = sendBuffer.Clone();
            sendBuffer.Empty();
           QueueSendBytes(asyncBuffer);
        }
        /// <summary>
        /// Uses the device's AsyncActionThread timer when one is set, otherwise the .NET thread
        /// pool, whose callback takes an object and so needs PerformSendBytesTP to cast it back.
        /// </summary>
        void QueueSendBytes(Bytes bytes)
        {
            isSending = true;
            if (AsyncActionThread != null)
            {
                AsyncActionThread.TheTimer.Call<Bytes>(PerformSendBytes, bytes);
            }
            else
            {
                System.Threading.ThreadPool.QueueUserWorkItem(PerformSendBytesTP, bytes);
            }
        }
        /// <summary>
        /// Clears isSending when the argument is not Bytes, so later sends are not held back
        /// waiting for a write that never happens.
        /// </summary>
        private void PerformSendBytesTP(object obj)
        {
            Bytes bytes = obj as Bytes;
            if (bytes == null)
            {
                isSending = false;
                return;
            }
            PerformSendBytes(bytes);
        }

        private void PerformSendBytes(Bytes bytes)
        {
            int timeout = 0;
            try
            {
                // Scales with length: 300 ms plus 10 ms per byte, so 100 bytes get 1300 ms.
                timeout = 300 + 10 * bytes.Length;
               port.WriteTimeout = timeout;
               port.Write(bytes.Data, 0, bytes.Length);
            }
            catch (Exception ex)
            {
            }
            // Cleared even when the write throws, so later sends still go out; the bytes of a
            // failed block are not written again.
            isSending = false;
        }
        /// <summary>
        /// Each poll first advances the open state machine and does nothing more until the port is
        /// open; then it flushes any queue left when the previous write finished, and finally
        /// passes received data to ReceiveBytes.
        /// </summary>
        public override void Cycle()
        {
            if (!Open()) return;
            // SendBytes flushes leftovers only when new bytes arrive, so this step covers a queue
            // that built up during the last write with no send since.
            if (!isSending && sendBuffer.Length > 0)
            {
                SendBufferedBytes();
            }
            Bytes bytes = new Bytes();
            if (Receive(bytes))
            {
                ReceiveBytes(bytes);
            }
        }
        /// <summary>
        /// Non-blocking state step that returns whether the port is usable; callers keep calling
        /// it. Example: a failed open sets Suspended at AgeMS 5000; calls return false until AgeMS
        /// passes 15000, then Waiting starts a new attempt on the next call.
        /// </summary>
        public bool Open()
        {
            switch (openState)
            {
                case ComOpenState.Waiting:
                    openState = ComOpenState.Opening;
                    if (AsyncActionThread != null)
                    {
                        // The timer gets the event-handler overload of PerformOpen; the thread
                        // pool gets the single-object overload.
                        AsyncActionThread.TheTimer.FireASAP(PerformOpen);
                    }
                    else
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(PerformOpen);
                    }
                    return false;

                case ComOpenState.Opening:
                    return false;
                case ComOpenState.CompletedOpen:
                    if (isOpen)
                    {
                        // OnIsOpenChanged fires here, once, on the step into Open, so listeners
                        // run on the thread that calls Open rather than inside PerformOpen.
                        openState = ComOpenState.Open;
                        OnIsOpenChanged();
                    }
                    else
                    {
                        openState = ComOpenState.Suspended;
                        msSuspend = Timer.AgeMS;
                    }
                    return isOpen;
                case ComOpenState.Open:
                    return true;
                case ComOpenState.Suspended:
                    double age = Timer.AgeMS - msSuspend;
                    if (age > 10000)
                    {
                        openState = ComOpenState.Waiting;
                    }
                    return false;
                default:
                    return isOpen;
            }
        }
        private void PerformOpen(object sender, EventArgs args)
        {
            PerformOpen(sender);
        }
        /// <summary>
        /// Always ends in CompletedOpen, whatever happened. An UnauthorizedAccessException, which
        /// SerialPort.Open raises when the port cannot be accessed, sets isOpen from port.IsOpen;
        /// any other exception leaves isOpen as it was.
        /// </summary>
        private void PerformOpen(object obj)
        {
            try
            {
                port.Open();
                isOpen = port.IsOpen;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                isOpen = port.IsOpen;
            }
            catch (System.Exception ex)
            {
            }
            openState = ComOpenState.CompletedOpen;
        }

        public override bool IsOpen
        {
            get { return isOpen; }
        }


        /// <summary>
        /// Reads whatever BytesToRead reports, re-checking after each read so data arriving
        /// meanwhile is included, but stops after 12 reads so one Cycle cannot loop without end on
        /// a busy port. An exception ends the loop, and the bytes already read are kept and
        /// reported.
        /// </summary>
        private bool Receive(Bytes bytes)
        {
            bool received = false;
            try
            {
                int count = 0;
                int len = port.BytesToRead;
                while(len > 0)
                {
                    byte[] block = new byte[len];
                    int readLen = port.Read(block, 0, len);
                    if (readLen > 0)
                    {
                        bytes.Add(block, readLen);
                        received = true;
                    }
                    if((count++) > 10)
                    {
                        len = -1;
                    }
                    else
                    {
                        len = port.BytesToRead;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return received;
        }
    }
    #endregion
}
