/*
 * Server side of the full-logger link: wraps an ILogger and serves its definitions, static data
 * and live data as telegrams on id 52 and a channel, 6 by default. A repeating timer sends
 * stay-alive telegrams every 5 seconds while stand-alone, and client requests are answered with
 * static data or definitions. Live bytes from the logger are forwarded at once. Each static-data
 * change or logger swap bumps a counter that prefixes the stay-alive, static-data and live-data
 * telegrams as a short in PC byte order. Init has to run before SetToDefault, which uses its
 * timer.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;
using static IXMETRA.IO.ALFStream;

namespace Lorlerix.API.Logging {
    /**
        * "FLRStub1" - Lorlerix V4 formatted telegram stub <BR>
        * @see IXMETRA.IO.Telegram
        */

    public class FullLoggerStub {
        public FullLoggerStub() {
            Init(Timer.UI);
        }
        
        public FullLoggerStub(int port) {
            Init(Timer.UI);
            SetToDefault(port);
        }

        public FullLoggerStub(Timer timer) {
            Init(timer);
        }

        public FullLoggerStub(Timer timer, int port) {
            Init(timer);
            SetToDefault(port);
        }

        /// <summary>
        /// The stay-alive repeat first fires after 5 seconds and then every 5 seconds on the given
        /// timer; constructors without a timer use Timer.UI.
        /// </summary>
        public void Init(Timer _timer) {
            counter = 0;
            channel = 6;
            isStandAlone = true;
            
            timer = _timer;
            filter = new TelegramFilter(OneID, channel);
            timer.AddRepeat(5 * Time.MS_SECOND, 5 * Time.MS_SECOND, CheckStayAlive);
        }

        /// <summary>
        /// Listens on the port with a server socket driven by the timer's cycle and makes it the
        /// telegram device.
        /// </summary>
        public void SetToDefault(int port) {
            ServerSocketDevice recv = new ServerSocketDevice(port);
            timer.AddCycle(IXMETRA.Action.CreateHandler(recv.Cycle));

            TelegramDevice dev = new TelegramDevice();
            dev.Device = recv;
            SetTeleDevice(dev);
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

        /**
        * "Versatile Clock" call - for stand alone - calls {@link #SendStayAlive} if the last send was more than five seconds ago.
        */
        public void Cycle(object sender, EventArgs args) {
            if (!isStandAlone)
                return;

            double age = Timer.AgeMS - msStayAlive;
            if (age < Time.MS_SECOND * 5)
                return;

            SendStayAlive();
        }

        /**
        * @return ILogger The logger supplying data
        * @see SetLogger
        */
        public ILogger Logger {
            get {
                return logger;
            }
            set {
                SetLogger(value);
            }
        }

        /**
        * Usually used to wrap actual hardware, but any compatible ILogger object will do.
        *
        * @param logger ILogger (usually hardware) that is the actual source of the data.
        */
        public void SetLogger(ILogger _logger) {
            if (logger != null) {
                staticData = null;
                logger.StaticDataChanged -= HandleStaticDataChanged;
                logger.LiveStream -= HandleLiveBytes;
            }

            logger = _logger;
            IncrementCounter();
            
            if (logger == null) {
                return;
            }

            logger.StaticDataChanged += HandleStaticDataChanged;
            logger.LiveStream += HandleLiveBytes;
            staticData = logger.StaticData.Clone();
        }

        void CheckStayAlive(object sender, EventArgs args) {
            if (!isStandAlone)
                return;

            SendStayAlive();
        }

        /// <summary>
        /// A change bumps the counter, takes a fresh copy and pushes it to clients without a
        /// request.
        /// </summary>
        void HandleStaticDataChanged(object sender, EventArgs args) {
            IncrementCounter();

            staticData = logger.StaticData.Clone();
            SendStaticData();
        }

        void HandleLiveBytes(Bytes bytes) {
            SendLiveBytes(bytes);
        }

        /// <summary>
        /// Only RequestStatic and RequestDefinitions are answered; other message types that match
        /// the filter are ignored.
        /// </summary>
        public void HandleTelegram(Telegram telegram) {
            if (!filter.Matches(telegram))
                return;

            int id = telegram.Head.three;
            switch ((LoggerMessage)id) {
                case LoggerMessage.RequestStatic:
                    SendStaticData();
                    break;
                case LoggerMessage.RequestDefinitions:
                    SendDefinitions();
                    break;
            }
        }

        /// <summary>
        /// Keeps the value within 1 to 10000, so 9999 becomes 10000 and 10000 becomes 1. It starts
        /// at 0, so the first bump gives 1, and 10000 fits in the short that CounterBytes writes.
        /// </summary>
        void IncrementCounter() {
            counter = (counter % 10000) + 1;
        }

        void SendStayAlive() {
            Telegram tele = filter.Create((int)LoggerMessage.StayAlive);
            tele.Add(CounterBytes());
            SendTelegram(tele);
        }

        void SendStaticData() {
            Telegram tele = filter.Create((int)LoggerMessage.StaticData);
            tele.Add(CounterBytes());
            tele.Add(staticData);
            SendTelegram(tele);
        }

        /// <summary>
        /// Skipped without a logger, because the body is built from the logger's types.
        /// </summary>
        void SendDefinitions() {
            if (logger == null)
                return;

            Telegram tele = filter.Create((int)LoggerMessage.Definitions);
            Bytes bytes = new Bytes();
            bytes.Capacity = 102;
            BytesWriter bw = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bw, ByteOrder.PC);

            WriteDefinitions(writer);

            tele.SetBody(bytes);
            SendTelegram(tele);
        }

        /// <summary>
        /// Writes the counter and then both type definitions, the layout that
        /// FullLoggerProxy.ReadDefinitions reads back; it needs a non-null logger.
        /// </summary>
        public void WriteDefinitions(OrderedBinaryWriter writer) {
            writer.WriteShort((short)counter);
            logger.DataType.WriteTo(writer);
            logger.CompType.WriteTo(writer);
        }

        void SendLiveBytes(Bytes bytes) {
            Telegram tele = filter.Create((int)LoggerMessage.LiveData);
            // Reserves room for the 2-byte counter plus the payload before both are added.
            tele.Reserve(sizeof(short) + bytes.Length);
            tele.Add(CounterBytes());
            tele.Add(bytes);
            SendTelegram(tele);
        }

        void SendTelegram(Telegram tele) {
            if (teleDevice == null)
                return;

            teleDevice.SendTelegram(tele);
        }

        Bytes CounterBytes() {
            Bytes bytes = new Bytes();
            BytesWriter bw = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bw, ByteOrder.PC);
            writer.WriteShort((short)counter);
            return bytes;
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

        Timer timer;
        ILogger logger;

        Bytes staticData;

        int counter;
        double msStayAlive;
        int channel;

        bool isStandAlone;

        TelegramDevice teleDevice;
        TelegramFilter filter;

        /// <summary>
        /// FullLoggerProxy builds its filter from this id as well, so both ends match.
        /// </summary>
        public const int OneID = 52;
    }

}
