/*
 * Holds a fixed number of port slots, fills them through SetPort, and tracks one selected port by
 * index. Encode and WriteTo write little-endian int32 values: the current index, the port count,
 * then for each port its message count followed by each message's own record. Decode and ReadFrom
 * read that layout back. They restore only the current index and the enabled flags, applied by
 * message name to ports already set on this object. Selection changes raise CurrentChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorlerix.API.GNSSDevice;
using IXMETRA;
using IXMETRA.IO;
using System.Runtime.CompilerServices;

namespace Lorlerix.Device.VeltaVel
{

    /// <summary>
    /// Represents the collection of communications ports.
    /// </summary>
    public class Oem6Ports : IPortsConfig
    {
        int nPort;
        List<IPortConfig> ports;
        List<IPort> readPorts;
        int currentIndex;

        public Oem6Ports(int _nPort)
        {
            // -1 means no current port; Current returns null for it.
            currentIndex = -1;    // no current configuration to start with
            nPort = _nPort;
            ports = new List<IPortConfig>(nPort);
            readPorts = new List<IPort>(nPort);
            Oem6Port p = null;
            for (int i = 0; i < nPort; i++)
            {
                // Slots start null, so any port must be filled through SetPort before it is
                // enumerated, serialized, sized or read into.
                ports.Add(p);												// Make space in the new list
                readPorts.Add(p);
            }
        }

        #region IFlattenable members

        public int BytesRequired
        {
            get
            {
                // Example: two ports with 16 messages each give 8 + 2 × (4 + the sum of the 16
                // messages' BytesRequired).
                int n = 2 * 4;                                          // curentIndex + nports
                foreach (var p in ports)
                {
                    n += 4;                                                // +nmessages
                    foreach (var m in p.Configs)
                        n += m.BytesRequired;                               // + msg configs
                }
                return n;
            }
        }

        /// <summary>
        /// Used by UpdateCommand.
        /// </summary>
        public bool Decode(Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            // Presizing to BytesRequired lets the writer fill the buffer without it growing.
            bytes.Capacity = BytesRequired;
            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        /// <summary>
        /// The current index and each message's enabled flag are applied to this object's ports,
        /// matched by message name. Any read error returns false, and currentIndex may already have
        /// changed by then.
        /// </summary>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // currentIndex is assigned before anything else is read, so a later failure leaves
                // the new index in place.
                currentIndex = reader.ReadInt32();                             // read and set the current configuration
                int count = reader.ReadInt32();								   // constructor and initialise a new configuration
                Oem6Ports config = new Oem6Ports(count);
                for (int i = 0; i < count; i++)
                {
                    Oem6Port port = new Oem6Port("");							// constructor to make default port
                    int nMsg = reader.ReadInt32();                             // read number of messages
                    for (int j = 0; j < nMsg; j++)							// read flags and interval
                    {
                        MessageSupport msg = new MessageSupport("");			// constructor to make messages
                        msg.ReadFrom(reader);
                        // Throws, and so makes the method return false, when the stream lists more
                        // ports than exist or a message name this port does not have.
                        ports[i].Find(msg.Name).IsEnabled = msg.IsEnabled;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes no length prefix or version, so ReadFrom must read back exactly this order.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(currentIndex);
            writer.Write(ports.Count);            
            foreach (var port in ports)
            {
                writer.Write(port.Count);                                       // write out the message count
                foreach (var msg in port.Configs)
                    msg.WriteTo(writer);                              // write out the GMessage itself
            }
        }
        #endregion

        /// <summary>
        /// Both lists get the same object, so the config and read-only views stay in step.
        /// </summary>
        public void SetPort(int index, IPortConfig port)
        {
            ports[index] = port;
            readPorts[index] = port;
        }

        #region IPorts.members

        public int Length
        {
            get { return nPort; }
        }

        int IPorts.Length
        {
            get { return nPort; }
        }

        public IPortConfig this[int index]
        {
            get { return ports[index]; }
        }

        /// <summary>
        /// Returns from ports, which holds the same objects as readPorts.
        /// </summary>
        IPort IPorts.this[int index]
        {
            get { return ports[index]; }
        }

        #region IEnumerable<IPort> Members

        public IEnumerator<IPortConfig> GetEnumerator()
        {
            return (IEnumerator<IPortConfig>)ports.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)ports.GetEnumerator();
        }

        IEnumerator<IPort> IEnumerable<IPort>.GetEnumerator()
        {
            return readPorts.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Ordinal, case-sensitive match on Ident; returns the first match or null.
        /// </summary>
        public IPortConfig Find(string name)
        {
            foreach (var port in this.ports)
                if (string.Compare(port.Ident, name) == 0)
                    return port;
            return null;
        }

        IPort IPorts.Find(string name)
        {
            foreach (var port in this.readPorts)
                if (string.Compare(port.Ident, name) == 0)
                    return port;
            return null;
        }

        /// <summary>
        /// Out-of-range indexes return null instead of throwing, which covers an index read from an
        /// encoded stream that has more ports.
        /// </summary>
        public IPort Current
        {
            get
            {
                if (this.currentIndex < 0)
                    return null;
                if (this.currentIndex >= this.ports.Count)
                    return null;
                return this.ports[currentIndex];
            }
            set
            {
                // A null value throws NullReferenceException, because Ident is read from it.
                SetCurrent(value.Ident);
            }
        }

        /// <summary>
        /// An ident with no match clears the selection to -1. CurrentChanged fires only if the
        /// index actually changed, so reselecting the current port raises nothing.
        /// </summary>
        private void SetCurrent(string ident)
        {
            int save = this.currentIndex;
            IPortConfig port = this.Find(ident);
            if (port == null)
            {
                currentIndex = -1;
                if (save != currentIndex)
                    OnCurrentChanged();
            }
            else
            {
                currentIndex = ports.IndexOf(port);
                if (save != currentIndex)
                    OnCurrentChanged();
            }
        }

        EventHandler currentChanged;
        public event EventHandler CurrentChanged {
			[MethodImpl (MethodImplOptions.Synchronized)]
			add { currentChanged += value; }
			[MethodImpl (MethodImplOptions.Synchronized)]
			remove { currentChanged -= value; }
		}

        protected void OnCurrentChanged()
        {
            EventHandler evt = this.currentChanged;
            if (evt != null)
                evt(this, EventArgs.Empty);
        }
        #endregion
       
        public IEnumerable<IPortConfig> Configs
        {
            get { return ports;}
        }
    }
}
