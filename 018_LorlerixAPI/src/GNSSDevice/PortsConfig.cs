/*
 * Keeps an ordered list of port configurations together with the position of the currently
 * selected one, and reads and writes them through the ordered binary reader and writer. Each
 * configuration added through Add has its Changed event forwarded as ConfigChanged, with that
 * configuration as sender. Clear detaches these handlers before emptying the list. The selection
 * is stored only as an index and is set by ident through SetCurrent, which raises CurrentChanged
 * only when the index moves. Read rebuilds the list first and restores the selection by name
 * afterwards, because the name lookup needs the populated list.
 */
namespace Lorlerix.API.GNSSDevice
{
    public class PortsConfig :
       IPortsConfig
    {
        /// <summary>
        /// Starts empty with currentIndex at -1, so Current returns null.
        /// </summary>
        public PortsConfig()
        {
            configs = new System.Collections.Generic.List<PortConfig>();
            currentIndex = -1;
        }
        /// <summary>
        /// Leaves exactly one configuration, set up with "No Port" defaults. currentIndex is not
        /// touched: a previous index of 0 now points at the new entry, and no CurrentChanged is
        /// raised.
        /// </summary>
        public void SetDefault()
        {
            this.Clear();
            PortConfig noport = new PortConfig();
            noport.SetDefault("No Port");
            this.Add(noport);
        }
        /// <summary>
        /// Unsubscribing before clearing means the removed configurations no longer raise
        /// ConfigChanged here. currentIndex is left as it was.
        /// </summary>
        public void Clear()
        {
            foreach (PortConfig config in configs)
            {
                config.Changed -= HandleConfigChanged;
            }

            configs.Clear();

        }
        /// <summary>
        /// Entries must go in through this method rather than configs.Add, so that their changes
        /// are forwarded and Clear can detach them again.
        /// </summary>
        protected void Add(PortConfig config)
        {
            configs.Add(config);
            config.Changed += HandleConfigChanged;
        }
        private void HandleConfigChanged(object sender, System.EventArgs e)
        {
            // A sender that is not an IPortConfig is dropped without raising ConfigChanged.
            IPortConfig config = sender as IPortConfig;
            if (config == null)
            {
                return;
            }
            OnConfigChanged(config, e);
        }

        public event System.EventHandler ConfigChanged;
        protected virtual void OnConfigChanged(object sender, System.EventArgs args)
        {

            System.EventHandler e = ConfigChanged;
            if (e != null)
            {
                e(sender, args);
            }
        }
        /// <summary>
        /// Record layout: the ident of the current port (an empty string when there is none), the
        /// port count as Int16, then each port through PortConfig.Write. Read consumes the fields
        /// in the same order.
        /// </summary>
        public static void Write(IXMETRA.IO.OrderedBinaryWriter writer, IPorts ports)
        {
            int portCount = ports.Length;

            if (ports.Current == null)
            {
                writer.Write("");
            }
            else
            {
                writer.Write(ports.Current.Ident);
            }
            writer.Write((short)portCount);

            foreach (IPortConfig port in ports)
            {
                PortConfig.Write(writer, port);
            }
        }

        /// <summary>
        /// Offers the same reader to each configuration in list order and stops at the first one
        /// whose PortConfig.Update returns true. Returns false if none accepts it.
        /// </summary>
        public static bool UpdateSingle(IXMETRA.IO.OrderedBinaryReader reader, IPortsConfig ports)
        {
            foreach (IPortConfig config in ports.Configs)
            {
                if (PortConfig.Update(reader, config))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The list is cleared first. If a configuration fails to read or an exception is thrown,
        /// the method returns false and keeps the entries read up to that point, with the selection
        /// unchanged.
        /// </summary>
        public bool Read(IXMETRA.IO.OrderedBinaryReader reader)
        {
            this.Clear();
            try
            {
                string currentPort = reader.ReadString();

                int portCount = reader.ReadInt16();
                for (int i = 0; i < portCount; i++)
                {
                    PortConfig config = new PortConfig();
                    if (!config.Read(reader))
                    {
                        return false;
                    }
                    this.Add(config);

                }

                // Runs after every entry has been added, because SetCurrent looks the name up in
                // the list. An ident that matches no configuration sets the index to -1.
                this.SetCurrent(currentPort);
                return true;

            }
            catch (System.Exception)
            {
                return false;
            }
        }
        public int Length
        {
            get { return configs.Count; }
        }
        /// <summary>
        /// An out-of-range index returns null here instead of throwing.
        /// </summary>
        public IPortConfig this[int index]
        {
            get
            {
                if (index < 0)
                {
                    return null;
                }
                if (index >= configs.Count)
                {
                    return null;
                }
                return configs[index];
            }
        }
        /// <summary>
        /// Returns the first configuration whose Ident is equal under the culture-sensitive
        /// String.Compare, so with duplicate idents the earlier one wins. Returns null when nothing
        /// matches.
        /// </summary>
        public IPortConfig Find(string name)
        {
            foreach (PortConfig config in configs)
            {
                int compare = System.String.Compare(config.Ident, name);
                if (compare == 0)
                {
                    return config;
                }
            }
            return null;
        }
        /// <summary>
        /// A lazy iterator over the live list. Adding or clearing entries while it is being
        /// enumerated makes the List enumerator throw.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IPortConfig> Configs
        {
            get
            {
                foreach (PortConfig cfg in configs)
                {
                    yield return cfg;
                }

            }
        }

        /// <summary>
        /// The explicit IPorts indexer has no range check, so a bad index throws
        /// ArgumentOutOfRangeException from the List.
        /// </summary>
        IPort IPorts.this[int index]
        { get { return configs[index]; } }
        IPort IPorts.Find(string name) { return this.Find(name); }


        /// <summary>
        /// Returns null when nothing is selected, or when the stored index is past the end of the
        /// list, for example after Clear.
        /// </summary>
        public IPort Current
        {
            get
            {
                if (currentIndex < 0)
                {
                    return null;
                }
                if (currentIndex >= configs.Count)
                {
                    return null;
                }
                return configs[currentIndex];
            }
            set
            {
                // Selection goes by Ident, so assigning a port from outside this list selects the
                // entry here with the same ident, if there is one. A null value throws
                // NullReferenceException.
                SetCurrent(value.Ident);
            }
        }
        private void SetCurrent(string ident)
        {
            // The old index is kept so that re-selecting the same port raises no CurrentChanged.
            int oldIndex = currentIndex;
            IPortConfig find = this.Find(ident);
            if (find == null)
            {
                currentIndex = -1;
                if (oldIndex != currentIndex)
                {
                    this.OnCurrentChanged();
                }
                return;
            }
            PortConfig currentPort = find as PortConfig;
            if (currentPort == null)
            {
                int count = configs.Count;
                for (int i = 0; i < count; i++)
                {
                    if (System.String.Compare(configs[i].Ident, ident, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        currentIndex = i;
                        if (oldIndex != currentIndex)
                        {
                            this.OnCurrentChanged();
                        }
                        return;
                    }
                }
            }

            // Example: with entries "A" and "B" and index 0, SetCurrent("B") finds B, IndexOf
            // gives 1, which differs from 0, so CurrentChanged fires.
            currentIndex = configs.IndexOf(currentPort);
            if (oldIndex != currentIndex)
            {
                this.OnCurrentChanged();
            }


        }

        /// <summary>
        /// The field is protected, so derived classes can reach the handler list that these event
        /// accessors wrap.
        /// </summary>
        protected System.EventHandler currentChanged;
        public event System.EventHandler CurrentChanged
        {
            add { currentChanged += value; }
            remove { currentChanged -= value; }

        }
        /// <summary>
        /// The sender is always this list and the arguments are empty, unlike ConfigChanged, whose
        /// sender is the configuration that changed.
        /// </summary>
        protected void OnCurrentChanged()
        {
            System.EventHandler e = currentChanged;
            if (e != null) e(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// All three enumerators yield the same list in its stored order. The non-generic one
        /// delegates to this method.
        /// </summary>
        public System.Collections.Generic.IEnumerator<IPort> GetEnumerator()
        {
            foreach (PortConfig config in configs)
            {
                yield return config;
            }
        }
        System.Collections.Generic.IEnumerator<IPortConfig> System.Collections.Generic.IEnumerable<IPortConfig>.GetEnumerator()
        {
            foreach (PortConfig config in configs)
            {
                yield return config;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        System.Collections.Generic.List<PortConfig> configs;
        /// <summary>
        /// A position rather than a reference: -1 means no selection, and neither Clear nor Add
        /// adjusts it.
        /// </summary>
        private int currentIndex;




    }
}
