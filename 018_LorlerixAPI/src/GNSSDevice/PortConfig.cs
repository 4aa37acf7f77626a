/*
 * Keeps the output settings of one GNSS port: its ident, an interval string and an ordered list of
 * message configs, with direct handles to the known message types. The list comes from SetDefault,
 * from Init (a copy of another port) or from Read (a binary record). Each of these ends in
 * SetWellKnownMessages, which fills the named fields and appends a MessageNotSupported placeholder
 * for each known name that is missing. The port raises Changed when its interval is set or when a
 * subscribed MessageSupport changes its enabled flag. Write and Update share one record layout:
 * ident, interval, an Int32 count, then each message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
    public class PortConfig : IPortConfig
    {
        public PortConfig()
        {
            this.ident = string.Empty;
            this.messages = new List<IMessageSupportConfig>();
            this.interval = string.Empty;
        }

        /// <summary>
        /// Clears the list first, so afterwards it holds only the placeholders from
        /// SetWellKnownMessages, one for each known name except HRP.
        /// </summary>
        public void SetDefault(string name)
        {
            this.ident = name;
            this.messages.Clear();
            this.interval = "sec1";
            this.SetWellKnownMessages();
        }

        public void Init(IPortConfig config)
        {
            this.ident = config.Ident;
            this.messages.Clear();
            this.interval = config.Interval;

            MessageSupport msc;

            foreach (IMessageSupportConfig ms in config.Configs)
            {
                msc = new MessageSupport(ms);
                // Each copy is subscribed so its later flag changes surface as this port's Changed
                // event; the source config is not observed.
                msc.IsEnabledChanged += this.HandleMessageIsEnabledChanged;
                this.messages.Add(msc);
            }

            this.SetWellKnownMessages();
        }

        public static void Write(OrderedBinaryWriter writer, IPortConfig port)
        {
            writer.Write(port.Ident);
            writer.Write(port.Interval);

            // The count includes placeholder entries, because they are part of the list.
            writer.Write(port.Count);

            foreach (IMessageSupportConfig p in port.Configs)
            {
                p.WriteTo(writer);
            }
        }

        /// <summary>
        /// Applies a stored record to an existing port without replacing its list. Only the
        /// interval and the enabled flags of messages found by name are changed.
        /// </summary>
        public static bool Update(OrderedBinaryReader reader, IPortConfig port)
        {
            try
            {
                int streamPos = (int)reader.BaseStream.Position;
                string ident = reader.ReadString();

                if (string.Compare(port.Ident, ident) != 0)
                {
                    // On an ident mismatch the stream is rewound to where this record began, so
                    // the caller can try the same record against another port.
                    reader.BaseStream.Seek(streamPos, System.IO.SeekOrigin.Begin);
                    return false;
                }

                port.Interval = reader.ReadString();

                int count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    // Each record is read into a throwaway object, and only its enabled flag is
                    // copied onto the port's message with the same name.
                    MessageSupport ms = new MessageSupport("");
                    ms.ReadFrom(reader);
                    IMessageSupportConfig imsc = port.Find(ms.Name);
                    imsc.IsEnabled = ms.IsEnabled;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the whole list from the record. If a message read fails, this returns false and
        /// the messages read so far stay in the list.
        /// </summary>
        public bool Read(OrderedBinaryReader reader)
        {
            try
            {
                this.messages.Clear();

                this.ident = reader.ReadString();

                // Sets through the property, so Changed fires for the new interval.
                this.Interval = reader.ReadString();

                int count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    MessageSupport ms = new MessageSupport("");

                    if (!ms.ReadFrom(reader))
                    {
                        return false;
                    }

                    this.messages.Add(ms);
                    // The handler is attached after ReadFrom, so the enabled change raised while
                    // reading does not reach this port.
                    ms.IsEnabledChanged += this.HandleMessageIsEnabledChanged;
                }

                this.SetWellKnownMessages();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void HandleMessageIsEnabledChanged(object sender, EventArgs e)
        {
            MessageSupport ms = sender as MessageSupport;
            // Listeners get the changed message in ValueArgs when the sender is a MessageSupport,
            // and empty args otherwise.
            EventArgs args = (ms == null) ? EventArgs.Empty : new ValueArgs<IMessageSupport>(ms);

            EventHandler listeners = this.changed;

            if (listeners != null)
            {
                listeners(this, args);
            }
        }

        /// <summary>
        /// The lookups run after the list is complete. A missing HRP gets a placeholder that is not
        /// appended, so it is never counted, enumerated or written.
        /// </summary>
        private void SetWellKnownMessages()
        {
            this.SetWellKnownMessage("GGA", ref this.gga);
            this.SetWellKnownMessage("GLL", ref this.gll);
            this.SetWellKnownMessage("VTG", ref this.vtg);
            this.SetWellKnownMessage("SVG", ref this.svg);
            this.SetWellKnownMessage("GGADP", ref this.ggadp);
            this.SetWellKnownMessage("GNS", ref this.gns);
            this.SetWellKnownMessage("GRS", ref this.grs);
            this.SetWellKnownMessage("GSA", ref this.gsa);
            this.SetWellKnownMessage("GST", ref this.gst);
            this.SetWellKnownMessage("GSV", ref this.gsv);
            this.SetWellKnownMessage("MSS", ref this.mss);
            this.SetWellKnownMessage("RMC", ref this.rmc);
            this.SetWellKnownMessage("ZDA", ref this.zda);
            this.SetWellKnownMessage("HDT", ref this.hdt);
            this.hrp = this.Find("HRP") ?? new MessageNotSupported("HRP");
        }

        private void SetWellKnownMessage(string name, ref IMessageSupportConfig config)
        {
            // Takes the first entry whose name matches exactly, with case sensitivity.
            config = this.Find(name);

            if (config == null)
            {
                config = new MessageNotSupported(name);
                this.messages.Add(config);
            }
        }

        public IMessageSupportConfig GGA { get { return this.gga; } }
        public IMessageSupportConfig GLL { get { return this.gll; } }
        public IMessageSupportConfig VTG { get { return this.vtg; } }
        public IMessageSupportConfig SVG { get { return this.svg; } }
        public IMessageSupportConfig GGADP { get { return this.ggadp; } }
        public IMessageSupportConfig GNS { get { return this.gns; } }
        public IMessageSupportConfig GRS { get { return this.grs; } }
        public IMessageSupportConfig GSA { get { return this.gsa; } }
        public IMessageSupportConfig GST { get { return this.gst; } }
        public IMessageSupportConfig GSV { get { return this.gsv; } }
        public IMessageSupportConfig MSS { get { return this.mss; } }
        public IMessageSupportConfig RMC { get { return this.rmc; } }
        public IMessageSupportConfig ZDA { get { return this.zda; } }
        public IMessageSupportConfig HDT { get { return this.hdt; } }
        public IMessageSupportConfig HRP { get { return this.hrp; } }

        /// <summary>
        /// Index order is list order: read or copied messages come first, followed by any appended
        /// placeholders.
        /// </summary>
        public IMessageSupportConfig this[int index] { get { return this.messages[index]; } }

        public IEnumerable<IMessageSupportConfig> Configs
        {
            get
            {
                foreach (MessageSupport ms in this.messages)
                {
                    yield return ms;
                }
            }
        }

        public string Ident { get { return this.ident; } }

        IMessageSupport IPort.GGA { get { return this.gga; } }
        IMessageSupport IPort.GLL { get { return this.gll; } }
        IMessageSupport IPort.VTG { get { return this.vtg; } }
        IMessageSupport IPort.SVG { get { return this.svg; } }
        IMessageSupport IPort.GGADP { get { return this.ggadp; } }
        IMessageSupport IPort.GNS { get { return this.gns; } }
        IMessageSupport IPort.GRS { get { return this.grs; } }
        IMessageSupport IPort.GSA { get { return this.gsa; } }
        IMessageSupport IPort.GST { get { return this.gst; } }
        IMessageSupport IPort.GSV { get { return this.gsv; } }
        IMessageSupport IPort.MSS { get { return this.mss; } }
        IMessageSupport IPort.RMC { get { return this.rmc; } }
        IMessageSupport IPort.ZDA { get { return this.zda; } }
        IMessageSupport IPort.HDT { get { return this.hdt; } }
        IMessageSupport IPort.HRP { get { return this.hrp; } }

        public int Count { get { return this.messages.Count; } }


        IMessageSupport IPort.this[int index] { get { return this.messages[index]; } }

        protected EventHandler changed;

        public event EventHandler Changed
        {
            add { this.changed += value; }
            remove { this.changed -= value; }
        }

        /// <summary>
        /// Searches linearly by exact name and returns the first match, or null when there is none.
        /// </summary>
        public IMessageSupportConfig Find(string name)
        {
            foreach (IMessageSupportConfig p in this.messages)
            {
                if (p.Name == name)
                {
                    return p;
                }
            }

            return null;
        }

        IMessageSupport IPort.Find(string name)
        {
            return this.Find(name);
        }

        public string Interval
        {
            get { return this.interval; }
            set
            {
                // Changed fires on every set, even when the value is the same.
                this.interval = value;

                EventHandler listeners = this.changed;

                if (listeners != null)
                {
                    listeners(this, EventArgs.Empty);
                }
            }
        }

        private string ident;
        private string interval;

        private IMessageSupportConfig gga;
        private IMessageSupportConfig ggalong;
        private IMessageSupportConfig gll;
        private IMessageSupportConfig vtg;
        private IMessageSupportConfig svg;
        private IMessageSupportConfig ggadp;
        private IMessageSupportConfig gns;
        private IMessageSupportConfig grs;
        private IMessageSupportConfig gsa;
        private IMessageSupportConfig gst;
        private IMessageSupportConfig gsv;
        private IMessageSupportConfig mss;
        private IMessageSupportConfig rmc;
        private IMessageSupportConfig zda;
        private IMessageSupportConfig hdt;
        private IMessageSupportConfig hrp;

        private List<IMessageSupportConfig> messages;

        public IEnumerator<IMessageSupport> GetEnumerator()
        {
            foreach (MessageSupport ms in this.messages)
            {
                yield return ms;
            }
        }

        IEnumerator<IMessageSupportConfig> IEnumerable<IMessageSupportConfig>.GetEnumerator()
        {
            foreach (MessageSupport ms in this.messages)
            {
                yield return ms;
            }
        }

        /// <summary>
        /// Returns the list's enumerator directly, so this non-generic path yields every entry as
        /// stored.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.messages.GetEnumerator();
        }
    }
}
