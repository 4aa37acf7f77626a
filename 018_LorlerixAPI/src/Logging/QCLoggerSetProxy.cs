/*
 * Stands in locally for a remote set of four loggers reached through a TelegramDevice. The
 * constructor hooks Cycle into the timer, builds a telegram filter and creates the fixed logger
 * list. Until init data arrives, Cycle sends an init request at most once per InitRequestInterval.
 * Matching incoming telegrams are dispatched on their head: StayAlive passes storage-day counts to
 * each logger by position, and InitData asks every logger for static data and marks the set
 * initialised, which stops the requests. Setting TelegramDevice moves the receive handler to the
 * new device and hands the device to every logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using IXMETRA.Sharp;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public class QCLoggerSetProxy : ILoggerSet
    {
        #region Consts
        /// <summary>
        /// Cycle compares this against differences of IXMETRA.Timer.AgeMS.
        /// </summary>
        public const int InitRequestInterval = 2000; // 2000ms
        #endregion

        public const int ControlID = 0;

        #region Constructor
        /// <summary>
        /// Initialise runs while teleDevice is still null, so the loggers have no device until the
        /// TelegramDevice property is set.
        /// </summary>
        public QCLoggerSetProxy(IXMETRA.Timer _timer)
        {
            _timer.AddCycle(new EventHandler(Cycle));

            filter = new TelegramFilter(52, ControlID);
            loggers = new List<FullLoggerProxy>();
            isInitialised = false;
            // With zero here, the first request goes out on the first cycle where AgeMS has
            // reached 2000.
            lastInitRequestSentTime = 0;

            Initialise();
        }
        #endregion

        /// <summary>
        /// Example: with the last request at 5000 and AgeMS at 6500, the gap of 1500 is under 2000,
        /// so nothing is sent; at 7000 a request is sent.
        /// </summary>
        public void Cycle(object sender, EventArgs args)
        {
            if (!isInitialised)
            {
                if (IXMETRA.Timer.AgeMS - lastInitRequestSentTime < InitRequestInterval)
                    return;

                SendInitRequest();
            }
        }

        /// <summary>
        /// The timestamp is updated even when there is no device, so retries are throttled either
        /// way.
        /// </summary>
        void SendInitRequest()
        {
            if (teleDevice == null)
            {
                lastInitRequestSentTime = IXMETRA.Timer.AgeMS;
                return;
            }
            Telegram tele = filter.Create(ControlID);
            teleDevice.SendTelegram(tele);
            tele = null;
            lastInitRequestSentTime = IXMETRA.Timer.AgeMS;
        }

        #region Logger structures
        // All Loggers
        double lastInitRequestSentTime;
        bool isInitialised;

        List<FullLoggerProxy> loggers;
        #endregion

        #region ILoggerSet Members

        public int Count { get { return loggers.Count; } }

        public System.Collections.Generic.IEnumerator<ILogger> GetEnumerator()
        {
            foreach (FullLoggerProxy l in loggers)
                yield return l;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ILogger this[int index]
        {
            get { return loggers[index]; }
        }

        #region Comms
        TelegramDevice teleDevice;
        public TelegramDevice TelegramDevice { get { return teleDevice; } set { SetTeleDevice(value); } }

        /// <summary>
        /// The early return keeps the handler from being subscribed twice to the same device. The
        /// old device is unhooked before switching, so its telegrams no longer reach this set.
        /// </summary>
        void SetTeleDevice(TelegramDevice _teleDevice)
        {
            if (teleDevice == _teleDevice)
                return;

            if (teleDevice != null)
                teleDevice.TelegramReceived -= HandleTelegramReceived;

            teleDevice = _teleDevice;

            if (teleDevice != null)
                teleDevice.TelegramReceived += HandleTelegramReceived;

            // The new device, null included, is passed to every logger.
            foreach (var logger in loggers)
                logger.TelegramDevice = _teleDevice;
        }

        TelegramFilter filter;
        /// <summary>
        /// Telegrams the filter rejects are ignored, and the message type is read from Head.three;
        /// unknown types are dropped.
        /// </summary>
        void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
                return;

            switch ((RemoteLoggerSetMessageType)telegram.Head.three)
            {
                case RemoteLoggerSetMessageType.StayAlive:
                    HandleStayAlive(telegram.Body);
                    break;
                case RemoteLoggerSetMessageType.InitData:
                    HandleInitData(telegram.Body);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The body holds an Int16 count followed by one Int16 storage-day value per logger, in
        /// list order. For example, count 2 with values 30 and 10 updates only loggers 0 and 1. A
        /// count larger than the list, or a body that is too short, throws. The catch then ends
        /// processing silently and keeps the updates already made.
        /// </summary>
        void HandleStayAlive(Bytes bytes)
        {
            BytesReader reader = new BytesReader(bytes);
            OrderedBinaryReader obr = new OrderedBinaryReader(reader);

            try {
                int nLoggers = obr.ReadInt16();

                for (int i = 0; i < nLoggers; ++i)
                {
                    int numStorageDays = obr.ReadInt16();
                    loggers[i].ReceiveStayAlive(numStorageDays);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The body is not read; receiving the message is enough to request static data from each
        /// logger and to set isInitialised.
        /// </summary>
        void HandleInitData(Bytes bytes)
        {
            for (int j = 0; j < loggers.Count; j++)
            {
                loggers[j].SendRequestStaticData();
            }

            isInitialised = true;
        }
        #endregion

        #region Initialise
        /// <summary>
        /// Creates four non-standalone loggers on channels 1 to 4 with the GPSNav, GloNav, Almanac
        /// and IO definitions from ALFStream. This list order is the index order that StayAlive,
        /// the indexer and GetStaticDataMethod rely on.
        /// </summary>
        void Initialise()
        {
            FullLoggerProxy gpsNav = new FullLoggerProxy();
            gpsNav.IsStandAlone = false;
            gpsNav.TelegramDevice = teleDevice;
            gpsNav.Channel = 1;
            gpsNav.SetDefinition(ALFStream.GPSNavDataType, ALFStream.GPSNavDeviceType);

            loggers.Add(gpsNav);

            FullLoggerProxy gloNav = new FullLoggerProxy();
            gloNav.IsStandAlone = false;
            gloNav.TelegramDevice = teleDevice;
            gloNav.Channel = 2;
            gloNav.SetDefinition(ALFStream.GloNavDataType, ALFStream.GloNavDeviceType);

            loggers.Add(gloNav);

            FullLoggerProxy almanac = new FullLoggerProxy();
            almanac.IsStandAlone = false;
            almanac.TelegramDevice = teleDevice;
            almanac.Channel = 3;
            almanac.SetDefinition(ALFStream.AlmanacDataType, ALFStream.AlmanacDeviceType);

            loggers.Add(almanac);

            FullLoggerProxy io = new FullLoggerProxy();
            io.IsStandAlone = false;
            io.TelegramDevice = teleDevice;
            io.Channel = 4;
            io.SetDefinition(ALFStream.IODataType, ALFStream.IODeviceType);

            loggers.Add(io);

            if (DefinitionChanged != null)
                DefinitionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The index is the position in the list built by Initialise, 0 to 3.
        /// </summary>
        public ALFStaticData GetStaticDataMethod(int index)
        {
            return loggers[index].GetStaticData;
        }

        /// <summary>
        /// Always true, because the logger list is fixed at construction.
        /// </summary>
        public bool IsDefined
        {
            get { return true; }
        }

        public event EventHandler DefinitionChanged;

        #endregion
        #endregion
    }
}
