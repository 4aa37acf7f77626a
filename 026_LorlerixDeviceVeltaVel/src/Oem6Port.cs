/*
 * Models one communications port as a fixed table of 16 output-message entries, with either
 * support or not-supported objects, plus an ident, a stream ID and an output interval. Each entry
 * is reached three ways: by a named property, by index, or by name through Find. Each of these
 * exists in a config flavour and in a read-only IPort flavour, and both flavours read the same
 * objects. Enable changes on any entry, and changes to Interval, are raised through the single
 * Changed event.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.GNSSDevice;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Represents a Communications Port.
    /// Provides:
    ///  Access to Output Messages configuration and status;
    /// </summary>
    public class Oem6Port : IPortConfig
    {
        string ident;
        string interval;
        /// <summary>
        /// ports and readPorts hold the same 16 objects in the same order; they differ only in
        /// element type, serving the config and read-only interfaces.
        /// </summary>
        List<IMessageSupportConfig> ports;
        List<IMessageSupport> readPorts;
        
        public Oem6Port(string _ident)
            : this(_ident, "")
        {
        }
        
        public Oem6Port(string _ident, string streamID)
        { 
            // Array order fixes the indexes used by every named property below, so inserting or
            // reordering entries here means renumbering them.
            IMessageSupportConfig[] init = {
                new MessageSupport(("GGA")),
                new MessageSupport(("GLL")),
                new MessageSupport(("VTG")),
                new MessageNotSupported("SVG"),
                new MessageNotSupported("GGADP"),
                new MessageNotSupported("GNS"),
                new MessageSupport(("GRS")),
                new MessageSupport(("GSA")),
                new MessageSupport(("GST")),
                new MessageSupport(("GSV")),
                new MessageNotSupported("MSS"),
                new MessageSupport(("RMC")),
                new MessageSupport(("ZDA")),
                new MessageSupport(("HDT")),
                new MessageNotSupported("ALM"),
                new MessageNotSupported("HRP")
            };
            
            ident = _ident;
            int length = init.Length;
            // Default interval, in the receiver's own command wording; changing it raises Changed.
            interval = "ONTIME 1";
            ports = new List<IMessageSupportConfig>(length);
            readPorts = new List<IMessageSupport>(length);
            for (int i = 0; i < length; i++)
            {
                ports.Add(init[i]);
                readPorts.Add(init[i]);
                // Every entry, supported or not, is wired to OnChanged, so toggling any one raises
                // this port's Changed event.
                ports[i].IsEnabledChanged += new EventHandler(OnChanged);
            }
            StreamID = streamID;
        }

        string streamID;
        public string StreamID { get { return streamID; } set { streamID = value; } }

        public IMessageSupportConfig GGA
        {
            get { return ports[0]; }
        }

        public IMessageSupportConfig GLL 
        {
            get { return ports[1]; }
        }

        public IMessageSupportConfig VTG
        {
            get { return ports[2]; }
        }

        public IMessageSupportConfig SVG
        {
            get { return ports[3]; }
        }

        public IMessageSupportConfig GGADP
        {
            get { return ports[4]; }
        }

        public IMessageSupportConfig GNS
        {
            get { return ports[5]; }
        }

        public IMessageSupportConfig GRS
        {
            get { return ports[6]; }
        }

        public IMessageSupportConfig GSA
        {
            get { return ports[7]; }
        }

        public IMessageSupportConfig GST
        {
            get { return ports[8]; }
        }

        public IMessageSupportConfig GSV
        {
            get { return ports[9]; }
        }

        public IMessageSupportConfig MSS
        {
            get { return ports[10]; }
        }

        public IMessageSupportConfig RMC
        {
            get { return ports[11]; }
        }

        public IMessageSupportConfig ZDA
        {
            get { return ports[12]; }
        }

        /// <summary>
        /// HDT sits before ALM in the constructor array, so ALM is index 14 and HDT index 13.
        /// </summary>
        public IMessageSupportConfig ALM
        {
            get { return ports[14]; }
        }

        public IMessageSupportConfig HDT
        {
            get { return ports[13]; }
        }

        public IMessageSupportConfig HRP
        {
            get { return ports[15]; }
        }

        IMessageSupport IPort.HRP
        {
            get { return ports[15]; }
        }

        IMessageSupport IPort.GGA
        {
            get { return ports[0]; }
        }

        IMessageSupport IPort.GLL
        {
            get { return ports[1]; }
        }

        IMessageSupport IPort.VTG
        {
            get { return ports[2]; }
        }

        IMessageSupport IPort.SVG
        {
            get { return ports[3]; }
        }

        IMessageSupport IPort.GGADP
        {
            get { return ports[4]; }
        }

        IMessageSupport IPort.GNS
        {
            get { return ports[5]; }
        }

        IMessageSupport IPort.GRS
        {
            get { return ports[6]; }
        }

        IMessageSupport IPort.GSA
        {
            get { return ports[7]; }
        }

        IMessageSupport IPort.GST
        {
            get { return ports[8]; }
        }

        IMessageSupport IPort.GSV
        {
            get { return ports[9]; }
        }

        IMessageSupport IPort.MSS
        {
            get { return ports[10]; }
        }

        IMessageSupport IPort.RMC
        {
            get { return ports[11]; }
        }

        IMessageSupport IPort.ZDA
        {
            get { return ports[12]; }
        }

        IMessageSupport IPort.HDT
        {
            get { return ports[13]; }
        }

        public int Count
        {
            get { return ports.Count; }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0 to 15, as List indexing does.
        /// </summary>
        public IMessageSupportConfig this[int index]
        {
            get { return ports[index]; }
        }

        IMessageSupport IPort.this[int index]
        {
            get { return readPorts[index]; }
        }

        public string Ident
        {
            get { return ident; }
        }

        EventHandler changed;
        public event EventHandler Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }

        /// <summary>
        /// Re-raises an entry change as this port's Changed, with the changed entry wrapped in
        /// ValueArgs; a sender that is not a MessageSupport is passed as null.
        /// </summary>
        public void OnChanged(object sender, EventArgs args)
        {
            MessageSupport ms = sender as MessageSupport;
            EventHandler evt = changed;
            if (evt != null)
                evt(this, new ValueArgs<IMessageSupport>(ms));
        }

        /// <summary>
        /// Linear, case-sensitive search returning the first entry with an exactly equal name, or
        /// null when none matches.
        /// </summary>
        public IMessageSupportConfig Find(string name)
        {
            foreach (IMessageSupportConfig port in readPorts)
            {
                if (port.Name == name)
                    return port;
            }
            return null;
        }

        IMessageSupport IPort.Find(string name)
        {
            foreach (IMessageSupport port in ports)
            {
                if (port.Name == name)
                    return port;
            }
            return null;
        }


        public string Interval
        {
            get { return interval; }
            set
            {
                if (interval != value)
                {
                    interval = value;
                    // An interval change has no entry of its own, so the event reports the GGA
                    // entry as the changed one.
                    OnChanged(GGA, null);
                }
            }
        }

        /// <summary>
        /// Implements IEnumerable.GetEnumerator().
        /// </summary>
        public IEnumerator<IMessageSupportConfig> GetEnumerator()
        {
            return ports.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ports.GetEnumerator();
        }

        IEnumerator<IMessageSupport> IEnumerable<IMessageSupport>.GetEnumerator()
        {
            return readPorts.GetEnumerator();
        }

        public IEnumerable<IMessageSupportConfig> Configs
        {
            get { return ports; }
        }
    }
}
