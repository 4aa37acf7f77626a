/*
 * Mirrors a remote logger set reached over a telegram device on the filter (0x34, 0x00). Until the
 * set is defined, a timer sends an InitRequest every 2000 ms. The first InitData reply that is
 * read in full builds one FullLoggerProxy per remote logger, marks the set defined, stops the
 * requests and raises DefinitionChanged. StayAlive telegrams carry one counter per logger, which
 * is handed to the proxies by position. Nothing is sent or received until TelegramDevice is
 * assigned, and incoming telegrams are dispatched on the third field of their header.
 */
using System.Collections.Generic;
using System;
namespace Lorlerix.API.Logging
{
    public class LoggerSetProxy :
        ILoggerSet
    {
        /// <summary>
        /// The first request fires after InitRequestInterval and then repeats at the same interval.
        /// timer is stored so that HandleInitData can later remove this callback.
        /// </summary>
        public LoggerSetProxy(IXMETRA.Timer _timer)
        {
            filter = new IXMETRA.IO.TelegramFilter(0x34, 0x00);
            loggers = new List<FullLoggerProxy>();
            isDefined = false;
            lastInitRequestSentTime = 0.0;
            _timer.AddRepeat(InitRequestInterval, InitRequestInterval, SendInitRequest);
            this.timer = _timer;
        }
        /// <summary>
        /// Does nothing without a device or once the set is defined. The request carries no body,
        /// only its message type in the header.
        /// </summary>
        private void SendInitRequest(object sender, System.EventArgs args)
        {
            if (teleDevice == null)
            {
                return;
            }
            if (!isDefined)
            {
                IXMETRA.IO.Telegram tele = filter.Create((int)RemoteLoggerSetMessageType.InitRequest);
                teleDevice.SendTelegram(tele);
                tele = null;
            }
        }
        IXMETRA.Timer timer;

        public const int InitRequestInterval = 2000;
        public const int ControlID = 0;

        double lastInitRequestSentTime;

        /// <summary>
        /// The control counter of the last accepted InitData. Once the set is defined, a reply
        /// carrying the same value is ignored.
        /// </summary>
        int counter;

        bool isDefined;

        IXMETRA.IO.TelegramFilter filter;

        public event System.EventHandler DefinitionChanged;


        System.Collections.Generic.List<FullLoggerProxy> loggers;

        public int Count
        {
            get { return loggers.Count; }
        }
        public ILogger this[int index]
        {
            get { return loggers[index]; }
        }

        public System.Collections.Generic.IEnumerator<ILogger> GetEnumerator()
        {
            foreach (FullLoggerProxy proxy in loggers)
            {
                yield return proxy;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        IXMETRA.IO.TelegramDevice teleDevice;
        public IXMETRA.IO.TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                SetTeleDevice(value);

            }
        }
        /// <summary>
        /// Assigning the same device is a no-op. Otherwise the receive handler moves to the new
        /// device. Proxies that already exist keep the device they were created with.
        /// </summary>
        private void SetTeleDevice(IXMETRA.IO.TelegramDevice _teleDevice)
        {
            if (teleDevice == _teleDevice)
            {
                return;
            }
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived -= HandleTelegramReceived;
            }
            teleDevice = _teleDevice;
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }
        private void HandleTelegramReceived(IXMETRA.IO.Telegram telegram)
        {
            if (!filter.Matches(telegram))
            {
                return;
            }

            // Only StayAlive and InitData are handled. InitRequest and any other type are ignored.
            RemoteLoggerSetMessageType messageType = (RemoteLoggerSetMessageType)telegram.Head.three;
            switch (messageType)
            {
                case RemoteLoggerSetMessageType.StayAlive:
                    HandleStayAlive(telegram.Body);
                    break;
                case RemoteLoggerSetMessageType.InitData:
                    HandleInitData(telegram.Body);
                    break;
            }
        }
        /// <summary>
        /// Body layout: an Int16 count, then that many Int16 counters, matched to the loggers by
        /// index. Any exception, such as a short body or more counters than proxies, is swallowed,
        /// and proxies earlier in the list keep the values they already received.
        /// </summary>
        private void HandleStayAlive(IXMETRA.IO.Bytes bytes)
        {
            IXMETRA.IO.BytesReader reader = new IXMETRA.IO.BytesReader(bytes);
            IXMETRA.IO.OrderedBinaryReader oReader = new IXMETRA.IO.OrderedBinaryReader(reader);

            int count;
            try
            {
                count = oReader.ReadInt16();
                for (int i = 0; i < count; i++)
                {
                    int log_counter = oReader.ReadInt16();
                    loggers[i].ReceiveStayAlive(log_counter);
                }
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Body layout: an Int16 control counter, an Int16 count, then for each logger an Int16
        /// channel followed by its definitions. If the two header fields cannot be read, nothing
        /// changes.
        /// </summary>
        private void HandleInitData(IXMETRA.IO.Bytes bytes)
        {
            IXMETRA.IO.BytesReader reader = new IXMETRA.IO.BytesReader(bytes);
            IXMETRA.IO.OrderedBinaryReader oReader = new IXMETRA.IO.OrderedBinaryReader(reader);
            int count = -1;
            int controlCounter = -1;
            try
            {
                controlCounter = oReader.ReadInt16();
                count = oReader.ReadInt16();
            }
            catch (System.Exception)
            {
                return;
            }
            // Once defined, a repeat of the same counter is ignored. Example: defined with counter
            // 3, a later reply carrying 3 is dropped, while one carrying 4 rebuilds the list.
            // Before the set is defined, any reply is accepted.
            if (isDefined)
            {
                if (counter == controlCounter)
                {
                    return;
                }
            }
            // The counter and the list are replaced before the entries are read, so a failure
            // partway leaves only the proxies read so far.
            counter = controlCounter;
            this.loggers.Clear();
            for (int i = 0; i < count; i++)
            {
                FullLoggerProxy proxy = new FullLoggerProxy();
                proxy.IsStandAlone = false;
                proxy.TelegramDevice = teleDevice;
                try
                {
                    proxy.Channel = oReader.ReadInt16();
                    proxy.ReadDefinitions(oReader);
                }
                catch (System.Exception)
                {
                    // The proxy that failed is detached and dropped. Returning here leaves
                    // isDefined unchanged, so an undefined set keeps sending requests.
                    if (proxy!=null)
                    {
                        proxy.TelegramDevice = null;
                    }                    
                    return;
                }
                loggers.Add(proxy);
            }
            // A redefinition after the first one replaces the loggers but raises no
            // DefinitionChanged.
            if (isDefined)
            {
                return;
            }
            isDefined = true;
            // Stops the InitRequest repeat, which is no longer needed once the set is defined.
            timer.Remove(this.SendInitRequest);

            System.EventHandler e = DefinitionChanged;
            if (e!=null)
            {
                e(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps the GetStaticData method of the proxy at index as an ALFStaticData delegate. An
        /// out-of-range index throws.
        /// </summary>
        public IXMETRA.IO.ALFStaticData GetStaticDataMethod(int index)
        {
            return new IXMETRA.IO.ALFStaticData(loggers[index].GetStaticData);
        }

        public bool IsDefined
        {
            get { return isDefined; }
        }
    }
}
