namespace Lorlerix.API.CorrectionDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using IXMETRA;
    using IXMETRA.IO;

    /// <summary>
    /// Proxy for a remote UHF data link, communicating with it through telegrams.
    /// </summary>
    public class UHFDataLinkProxy : IUHFDataLinkConfig
    {
        /// <summary>
        /// Number of milliseconds between init requests
        /// </summary>
        public const int InitRequestInterval = 5000;

        private EventHandler initialised;

        private string protocol = string.Empty;
        private List<string> supportedProtocols = new List<string>();
        private DataUpdateHandler protocolChangedHandler;

        private SquelchLevel squelch;
        private DataUpdateHandler squelchChangedHandler;

        private string modulation = string.Empty;
        private List<string> supportedModulations = new List<string>();
        private DataUpdateHandler modulationChangedHandler;

        private string errorCorrection = string.Empty;
        private List<string> supportedErrorCorrections = new List<string>();
        private DataUpdateHandler errorCorrectionChangedHandler;

        private double channelSpacing;
        private DataUpdateHandler channelSpacingChangedHandler;

        private string linkName = string.Empty;
        private DataUpdateHandler linkNameChangedHandler;

        private bool isInit;
        private double lastInitRequestSentTime;

        private TelegramDevice teleDevice;
        private TelegramFilter filter;


        /// <summary>
        /// Initializes a new instance of the <see cref="UHFDataLinkProxy"/> class.
        /// </summary>
        public UHFDataLinkProxy()
        {
            // Only telegrams whose header matches these two identifiers reach the handlers here;
            // outgoing telegrams are built from the same filter, so both directions share one
            // addressing pair.
            this.filter = new TelegramFilter(66, 88);
            // Until an InitData telegram has been parsed in full, Cycle keeps re-requesting it and
            // change telegrams are ignored.
            this.isInit = false;
        }


        /// <summary>
        /// Gets or sets the TelegramDevice to communicate with the hardware
        /// </summary>
        public TelegramDevice TelegramDevice
        {
            get
            {
                return this.teleDevice;
            }

            set
            {
                this.SetTeleDevice(value);
            }
        }


        /// <summary>
        /// Sets the teleDevice.
        /// </summary>
        /// <param name="_teleDevice">The tele device.</param>
        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            // Assigning the same device again must not subscribe a second time, or every telegram
            // would be handled twice.
            if (this.teleDevice == _teleDevice)
            {
                return;
            }

            // Unsubscribe from the old device first so a replaced device can no longer push values
            // into this proxy.
            if (this.teleDevice != null)
            {
                this.teleDevice.TelegramReceived -= this.HandleTelegramReceived;
            }

            this.teleDevice = _teleDevice;

            if (this.teleDevice != null)
            {
                this.teleDevice.TelegramReceived += this.HandleTelegramReceived;
            }
        }


        /// <summary>
        /// Run cycle for the controller
        /// </summary>
        public void Cycle()
        {
            // Once initialised, no further init requests are sent; later values arrive only
            // through change telegrams.
            if (!this.isInit)
            {
                // lastInitRequestSentTime starts at 0, so the first Cycle after the timer passes
                // 5000 ms sends a request. A negative difference means the timer moved backwards,
                // and a request is sent at once rather than waiting for it to catch up.
                double difference = Timer.AgeMS - this.lastInitRequestSentTime;
                if (difference > InitRequestInterval || difference < 0)
                {
                    this.SendInitRequest();
                }
            }
        }


        /// <summary>
        /// Handles a new telegram from the tele device.
        /// </summary>
        /// <param name="telegram">The telegram.</param>
        private void HandleTelegramReceived(Telegram telegram)
        {
            // Telegrams meant for other endpoints on the same device are ignored.
            if (!this.filter.Matches(telegram))
            {
                return;
            }

            // The third header byte carries the message type; values not listed below are dropped
            // silently.
            switch ((RemoteUHFDataLinkMessageType)telegram.Head.three)
            {
                case RemoteUHFDataLinkMessageType.InitData:
                    this.HandleInitData(telegram);
                    break;
                case RemoteUHFDataLinkMessageType.ProtocolChanged:
                    // Single-field updates are discarded before initialisation, so the supported
                    // lists and the other fields are never left half filled from change telegrams
                    // alone.
                    if (this.isInit)
                    {
                        Utils.ReadTelegram(telegram, this.ProtocolReader);
                    }

                    break;
                case RemoteUHFDataLinkMessageType.SquelchChanged:
                    if (this.isInit)
                    {
                        Utils.ReadTelegram(telegram, this.SquelchReader);
                    }

                    break;
                case RemoteUHFDataLinkMessageType.ModulationChanged:
                    if (this.isInit)
                    {
                        Utils.ReadTelegram(telegram, this.ModulationReader);
                    }

                    break;
                case RemoteUHFDataLinkMessageType.ErrorCorrectionChanged:
                    if (this.isInit)
                    {
                        Utils.ReadTelegram(telegram, this.ErrorCorrectionReader);
                    }

                    break;
                case RemoteUHFDataLinkMessageType.ChannelSpacingChanged:
                    if (this.isInit)
                    {
                        Utils.ReadTelegram(telegram, this.ChannelSpacingReader);
                    }

                    break;
                case RemoteUHFDataLinkMessageType.LinkNameChanged:
                    if (this.isInit)
                    {
                        Utils.ReadTelegram(telegram, this.LinkNameReader);
                    }

                    break;
            }
        }


        /// <summary>
        /// Handles the init data.
        /// </summary>
        /// <param name="telegram">The telegram.</param>
        private void HandleInitData(Telegram telegram)
        {
            // The read order below is the wire layout of the init telegram and must match the
            // sender field for field; reordering shifts every later value.
            OrderedBinaryReader reader = telegram.Reader;

            try
            {
                // Each reader fires its own change event as it goes, so subscribers may see a
                // partly loaded set of values before Initialised is raised.
                this.ProtocolReader(reader);
                this.CollectionReader<string>(this.supportedProtocols, reader);
                this.SquelchReader(reader);
                this.ModulationReader(reader);
                this.CollectionReader<string>(this.supportedModulations, reader);
                this.ErrorCorrectionReader(reader);
                this.CollectionReader<string>(this.supportedErrorCorrections, reader);
                this.ChannelSpacingReader(reader);
                this.LinkNameReader(reader);
            }
            catch (Exception)
            {
                // A short or malformed telegram leaves isInit false, so Cycle requests the init
                // data again after the next interval. Fields read before the failure keep their
                // new values.
                return;
            }

            this.isInit = true;
            // The delegate is copied to a local so an unsubscribe on another thread cannot null it
            // between the check and the call.
            EventHandler initialisedHandler = this.initialised;
            if (initialisedHandler != null)
            {
                initialisedHandler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Handles a new telegram containing the protocol string.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ProtocolReader(OrderedBinaryReader reader)
        {
            this.protocol = reader.ReadString();
            this.FireUpdate(this.protocolChangedHandler);
        }


        /// <summary>
        /// Handles a new telegram containing the squelch level.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void SquelchReader(OrderedBinaryReader reader)
        {
            // Squelch travels as a 16-bit value and is cast straight to the enum; unknown numbers
            // are kept as they are.
            this.squelch = (SquelchLevel)reader.ReadShort();
            this.FireUpdate(this.squelchChangedHandler);
        }


        /// <summary>
        /// Handles a new telegram containing the modulation.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ModulationReader(OrderedBinaryReader reader)
        {
            this.modulation = reader.ReadString();
            this.FireUpdate(this.modulationChangedHandler);
        }


        /// <summary>
        /// Handles a new telegram containing the error correction.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ErrorCorrectionReader(OrderedBinaryReader reader)
        {
            this.errorCorrection = reader.ReadString();
            this.FireUpdate(this.errorCorrectionChangedHandler);
        }


        /// <summary>
        /// Handles a new telegram containing the channel spacing.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ChannelSpacingReader(OrderedBinaryReader reader)
        {
            // Channel spacing is read-only here; no telegram is ever sent to change it.
            this.channelSpacing = reader.ReadDouble();
            this.FireUpdate(this.channelSpacingChangedHandler);
        }


        /// <summary>
        /// Handles a new telegram containing the link name.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void LinkNameReader(OrderedBinaryReader reader)
        {
            this.linkName = reader.ReadString();
            this.FireUpdate(this.linkNameChangedHandler);
        }


        /// <summary>
        /// Helper function for reading a collection of values.
        /// </summary>
        /// <typeparam name="T">Type of each element</typeparam>
        /// <param name="collection">Collection of elements</param>
        /// <param name="reader">BinaryReader to read from</param>
        private void CollectionReader<T>(ICollection<T> collection, OrderedBinaryReader reader)
        {
            // The list is cleared before reading, so a repeated init telegram replaces the
            // supported values rather than appending duplicates.
            collection.Clear();
            // Element types without a registered flattener are rejected before anything is read,
            // which HandleInitData treats like any other parse failure.
            IFlattener<T> flattener = Flattenable.FindFlattener<T>();
            if (flattener == null)
            {
                throw new InvalidDataException("Collection type not supported for flattening");
            }

            // The count is a 16-bit value; zero yields an empty list and a negative value reads no
            // items.
            int count = reader.ReadShort();

            for (int i = 0; i < count; i++)
            {
                // Each item starts from its default value because ReadItem fills it by reference.
                T item = default(T);
                flattener.ReadItem(reader, ref item);
                collection.Add(item);
            }
        }


        /// <summary>
        /// Fires an update event.
        /// </summary>
        /// <param name="eventHandler">The event handler to fire.</param>
        private void FireUpdate(DataUpdateHandler eventHandler)
        {
            // Copying to a local guards against the handler being removed between the null check
            // and the call.
            DataUpdateHandler handler = eventHandler;

            if (handler != null)
            {
                handler();
            }
        }


        /// <summary>
        /// Sends the init request.
        /// </summary>
        private void SendInitRequest()
        {
            // With no device attached nothing is sent and the timestamp is left alone, so the
            // request is tried again on the next Cycle.
            if (this.teleDevice == null)
            {
                return;
            }

            // Message type 0 is the init request; it carries no payload.
            Telegram telegram = this.filter.Create(0);
            this.teleDevice.SendTelegram(telegram);
            this.lastInitRequestSentTime = Timer.AgeMS;
        }


        /// <summary>
        /// Sends the string update request.
        /// </summary>
        /// <param name="type">The type of update.</param>
        /// <param name="newValue">The new value to be sent.</param>
        private void SendStringUpdate(RemoteUHFDataLinkMessageType type, string newValue)
        {
            // Without a device the requested change is dropped with no error.
            if (this.teleDevice == null)
            {
                return;
            }

            Telegram telegram = this.filter.Create((int)type);
            OrderedBinaryWriter writer = telegram.Writer;
            // Only the request is sent; the local value changes when the remote link answers with
            // the matching Changed telegram.
            writer.Write(newValue);
            this.teleDevice.SendTelegram(telegram);
        }


        /// <summary>
        /// Sends the squelch update.
        /// </summary>
        /// <param name="newValue">The new value to be sent.</param>
        private void SendSquelchUpdate(SquelchLevel newValue)
        {
            if (this.teleDevice == null)
            {
                return;
            }

            Telegram telegram = this.filter.Create((int)RemoteUHFDataLinkMessageType.SquelchUpdate);
            OrderedBinaryWriter writer = telegram.Writer;
            // Squelch is written as a 16-bit value, matching how SquelchReader reads it back.
            writer.WriteShort((short)newValue);
            this.teleDevice.SendTelegram(telegram);
        }


        /// <summary>
        /// Raised when this UHF link has been initialised
        /// </summary>
        public event EventHandler Initialised
        {
            // Synchronized accessors lock on the instance, so subscribing and unsubscribing from
            // several threads cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.initialised += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.initialised -= value;
            }
        }


        /// <summary>
        /// Raised when the protocol has been updated
        /// </summary>
        public event DataUpdateHandler ProtocolChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.protocolChangedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.protocolChangedHandler -= value;
            }
        }


        /// <summary>
        /// Raised when the squelch level has been updated
        /// </summary>
        public event DataUpdateHandler SquelchChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.squelchChangedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.squelchChangedHandler -= value;
            }
        }


        /// <summary>
        /// Raised when the modulation has been updated
        /// </summary>
        public event DataUpdateHandler ModulationChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.modulationChangedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.modulationChangedHandler -= value;
            }
        }


        /// <summary>
        /// Raised when the error correction scheme has been updated
        /// </summary>
        public event DataUpdateHandler ErrorCorrectionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.errorCorrectionChangedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.errorCorrectionChangedHandler -= value;
            }
        }


        /// <summary>
        /// Raised when the channel spacing has been updated
        /// </summary>
        public event DataUpdateHandler ChannelSpacingChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.channelSpacingChangedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.channelSpacingChangedHandler -= value;
            }
        }


        /// <summary>
        /// Raised when the link name has been updated
        /// </summary>
        public event DataUpdateHandler LinkNameChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.linkNameChangedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.linkNameChangedHandler -= value;
            }
        }


        #region IUHFDataLinkConfig Members

        /// <summary>
        /// Gets and sets the currently active protocol string.
        /// </summary>
        /// <remarks>
        /// Set this to a new value to have the protocol changed
        /// </remarks>
        public string Protocol
        {
            get
            {
                return this.protocol;
            }

            set
            {
                // The getter keeps returning the old protocol until the link confirms the change
                // with a ProtocolChanged telegram.
                this.SendStringUpdate(RemoteUHFDataLinkMessageType.ProtocolUpdate, value);
            }
        }


        /// <summary>
        /// Gets the list of all known supported protocols.
        /// </summary>
        public ICollection<string> SupportedProtocols
        {
            get
            {
                // The live list is returned, and its contents are replaced in place whenever init
                // data arrives.
                return this.supportedProtocols;
            }
        }


        /// <summary>
        /// Gets and sets the squelch level.
        /// </summary>
        /// <remarks>Set this to have the squelch level changed.</remarks>
        public SquelchLevel Squelch
        {
            get
            {
                return this.squelch;
            }

            set
            {
                // Nothing changes locally here; Squelch updates only when a SquelchChanged
                // telegram comes back.
                this.SendSquelchUpdate(value);
            }
        }


        /// <summary>
        /// Gets and sets the UHF data modulation.
        /// </summary>
        /// <remarks>Set this to have the modulation changed.</remarks>
        public string Modulation
        {
            get
            {
                return this.modulation;
            }

            set
            {
                this.SendStringUpdate(RemoteUHFDataLinkMessageType.ModulationUpdate, value);
            }
        }


        /// <summary>
        /// Gets the list of supported modulations.
        /// </summary>
        public ICollection<string > SupportedModulations
        {
            get
            {
                return this.supportedModulations;
            }
        }


        /// <summary>
        /// Gets and sets the UHF data error correction scheme.
        /// </summary>
        /// <remarks>Set this to have the error correction scheme changed.</remarks>
        public string ErrorCorrection
        {
            get
            {
                return this.errorCorrection;
            }

            set
            {
                this.SendStringUpdate(RemoteUHFDataLinkMessageType.ErrorCorrectionUpdate, value);
            }
        }


        /// <summary>
        /// Gets the list of supported error corrections.
        /// </summary>
        public ICollection<string> SupportedErrorCorrections
        {
            get
            {
                return this.supportedErrorCorrections;
            }
        }


        /// <summary>
        /// Gets the channel spacing.
        /// </summary>
        public double ChannelSpacing
        {
            get
            {
                return this.channelSpacing;
            }
        }


        /// <summary>
        /// Gets and sets the connected link's name.
        /// </summary>
        /// <remarks>Set this to alter the link name.</remarks>
        public string LinkName
        {
            get
            {
                return this.linkName;
            }

            set
            {
                // The new name is applied only after the link echoes it in a LinkNameChanged
                // telegram.
                this.SendStringUpdate(RemoteUHFDataLinkMessageType.LinkNameUpdate, value);
            }
        }

        #endregion
    }
}
