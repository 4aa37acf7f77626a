/*
 * Client side of the full-logger link. It receives telegrams on the stub's id and a channel, 6 by
 * default, reads their leading 16-bit counter and message type, and keeps the DataType and
 * CompType definitions plus the last static data. While no definition is held, stay-alive and
 * live-data telegrams trigger a definitions request; once definitions are read, set or changed,
 * static data is requested. Live data is passed on through LiveStream without its counter, and new
 * static data raises StaticDataChanged. Outgoing telegrams go only through an attached
 * TelegramDevice and are then raised on TelegramOut.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;
using static IXMETRA.IO.ALFStream;

using Type = IXMETRA.IO.ALFStream.Type;

namespace Lorlerix.API.Logging {
    public class FullLoggerProxy : ILogger {
        public event EventHandler DefinitionChanged;
        public event TelegramHandler TelegramOut;

        public FullLoggerProxy() {
            channel = 6;
            counter = 0;
            staticData = new Bytes();
            
            isDefined = false;
            dataType = new Type();
            compType = new Type();

            filter = new TelegramFilter(FullLoggerStub.OneID, channel);
            isStandAlone = true;
        }
        
        /**
        * Channel Read/Write access.  Updates the TelegramFilter with the new channel.
        * @see #SetOneID
        */
        public int Channel {
            get {
                return channel;
            }
            set {
                channel = value;
                filter.Set(filter.OneID, channel);
            }
        }
        
        /**
        * Set the Telegram "One ID" and Channel used to identify communication telegrams between client(s) and server(s).
        * @param oneID           New OneID to be used for client/server filter.
        */
        public void SetOneID(int oneID) {
            filter.Set(oneID, channel);
        }
        
        /**
        * @return Number of times the status of the server has changed.
        */
        public int Counter {
            get {
                return counter;
            }
        }
        
        /// <summary>
        /// Each matched body starts with a short counter in PC byte order, which is read here
        /// before dispatch, leaving the reader positioned after it for Definitions. Any decode
        /// exception drops the telegram, and stay-alive is only handled while stand-alone.
        /// </summary>
        public void HandleTelegram(Telegram telegram) {
            if (!filter.Matches(telegram))
                return;

            // This local shadows the field; only ReceiveStaticData copies it into the field.
            int counter = 0;
            try {
                BytesReader br = new BytesReader(telegram.Body);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, ByteOrder.PC);
                counter = reader.ReadShort();

                int id = telegram.Head.three;
                switch ((LoggerMessage)id) {
                    case LoggerMessage.StayAlive:
                        if (isStandAlone)
                            ReceiveStayAlive(counter);
                        break;
                    case LoggerMessage.StaticData:
                        ReceiveStaticData(counter, telegram.Body);
                        break;
                    case LoggerMessage.LiveData:
                        ReceiveLiveData(counter, telegram.Body);
                        break;
                    case LoggerMessage.Definitions:
                        ReceiveDefintions(counter, reader);
                        break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends a definitions request while none are held; the counter argument is not used.
        /// </summary>
        public void ReceiveStayAlive(int inCounter) {
            if (isDefined)
                return;

            SendRequestDefintions();
        }

        /// <summary>
        /// Drops the 2-byte counter from the body and copies the rest into the held static data
        /// before notifying listeners.
        /// </summary>
        void ReceiveStaticData(int inCounter, Bytes bytes) {
            counter = inCounter;

            staticData.Copy(bytes.SubBytes(2));
            if (staticDataChanged != null)
                staticDataChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Live data that arrives before definitions are held is discarded, and a definitions
        /// request is sent instead.
        /// </summary>
        void ReceiveLiveData(int inCounter, Bytes bytes) {
            if (!isDefined) {
                SendRequestDefintions();
                return;
            }

            if (liveStream != null)
                liveStream(bytes.SubBytes(2));
        }

        /// <summary>
        /// Reads the layout written by the stub's WriteDefinitions (short counter, data type, comp
        /// type), so the reader must be positioned at the counter. It then asks for static data.
        /// </summary>
        public void ReadDefinitions(OrderedBinaryReader reader) {
            counter = reader.ReadInt16();
            dataType.ReadFrom(reader);
            compType.ReadFrom(reader);
            isDefined = true;
            
            SendRequestStaticData();
        }
        
        public void SetDefinition(Type dataType, Type compType) {
            this.dataType = dataType;
            this.compType = compType;
            isDefined = true;

            SendRequestStaticData();
        }

        /// <summary>
        /// Called with the reader already past the counter. It first acts as a stay-alive, which
        /// sends a definitions request if none are held, and then decodes both types into
        /// temporaries so that a failed read leaves the current ones unchanged. Only when either
        /// type differs are they copied in, DefinitionChanged raised and static data requested;
        /// identical definitions change nothing, not even isDefined.
        /// </summary>
        void ReceiveDefintions(int inCounter, OrderedBinaryReader reader) {
            ReceiveStayAlive(inCounter);
            Type _dataType = new Type();
            Type _compType = new Type();

            try {
                _dataType.ReadFrom(reader);
                _compType.ReadFrom(reader);
            }
            catch (Exception) {
                return;
            }
            bool differs = false;

            if (!dataType.IsTheSameAs(_dataType)) {
                dataType.Copy(_dataType);
                differs = true;
            }
            if (!compType.IsTheSameAs(_compType)) {
                compType.Copy(_compType);
                differs = true;
            }

            if (differs) {
                isDefined = true;
                if (DefinitionChanged != null)
                    DefinitionChanged(this, EventArgs.Empty);

                SendRequestStaticData();
            }
        }

        void SendRequestDefintions() {
            Telegram tele = filter.Create((int)LoggerMessage.RequestDefinitions);
            SendTelegram(tele);
        }

        public void SendRequestStaticData() {
            Telegram tele = filter.Create((int)LoggerMessage.RequestStatic);
            SendTelegram(tele);
        }

        /// <summary>
        /// Without a device nothing is sent and TelegramOut is not raised.
        /// </summary>
        void SendTelegram(Telegram telegram) {
            if (teleDevice == null)
                return;

            teleDevice.SendTelegram(telegram);
            if (TelegramOut != null)
                TelegramOut(telegram);
        }

        public bool IsDefined {
            get {
                return isDefined;
            }
        }

        public Type DataType {
            get {
                return dataType;
            }
        }

        public Type CompType {
            get {
                return compType;
            }
        }

        // StaticData, LiveStream
        public Bytes StaticData {
            get {
                return staticData;
            }
        }
        public event EventHandler StaticDataChanged {
            add {
                staticDataChanged += value;
            }
            remove {
                staticDataChanged -= value;
            }
        }

        public Bytes GetStaticData() {
            return staticData;
        }
        public event BytesHandler LiveStream {
            add {
                liveStream += value;
            }
            remove {
                liveStream -= value;
            }
        }

        public TelegramDevice TelegramDevice {
            get {
                return teleDevice;
            }
            set {
                SetTeleDevice(value);
            }
        }

        /// <summary>
        /// Setting the same device again does nothing, which keeps HandleTelegram from being
        /// subscribed twice.
        /// </summary>
        void SetTeleDevice(TelegramDevice _teleDevice) {
            if (teleDevice == _teleDevice)
                return;

            if (teleDevice != null)
                teleDevice.TelegramReceived -= HandleTelegram;
            teleDevice = _teleDevice;
            
            if (teleDevice == null)
                return;

            teleDevice.TelegramReceived += HandleTelegram;
        }

        public bool IsStandAlone {
            get {
                return isStandAlone;
            }
            set {
                isStandAlone = value;
            }
        }

        Bytes staticData;

        int channel;
        int counter;

        bool isDefined;
        Type dataType;
        Type compType;

        // handler references
        EventHandler staticDataChanged;
        /// <summary>
        /// Backing delegates for the custom StaticDataChanged and LiveStream events, invoked
        /// directly by the receive methods.
        /// </summary>
        BytesHandler liveStream;

        bool isStandAlone;

        TelegramDevice teleDevice;
        TelegramFilter filter;

    }
}
