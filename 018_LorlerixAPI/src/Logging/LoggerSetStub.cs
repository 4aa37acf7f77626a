/*
 * Publishes a local logger set over a listening socket to the remote side that LoggerSetProxy
 * reads. Each logger is wrapped in a FullLoggerStub on consecutive channels starting at 1. An
 * InitData telegram describing the stubs is sent whenever the set changes or an InitRequest
 * arrives. Every 5000 ms a StayAlive telegram carries each stub's counter in list order. The
 * timer's cycle callback polls the socket. Both telegrams use the same filter and the same Int16
 * field order that the proxy expects.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public class LoggerSetStub
    {
        /// <summary>
        /// Registers socket polling on every timer cycle and StayAlive sending every 5000 ms. Both
        /// run from construction on and do nothing until a socket or device exists.
        /// </summary>
        public LoggerSetStub(Timer _timer)
        {
            timer = _timer;
            filter = new TelegramFilter(0x34, 0x00);
            loggerStubs = new System.Collections.Generic.List<FullLoggerStub>();
            msStayAlive = 0.0;
            counter = 0;
            timer.AddCycle(Cycle);
            timer.AddRepeat(5000, 5000, SendStayAlive);
        }
        /// <summary>
        /// Detaches the old TelegramDevice from the old socket and closes that socket, then wraps a
        /// new server socket on the given port in a new TelegramDevice and points the existing
        /// stubs at it. No InitData is sent here; the remote InitRequest triggers it.
        /// </summary>
        public void SetToDefault(int port)
        {
            if (socket != null)
            {
                if (teleDevice != null)
                {
                    teleDevice.Device = null;
                }
                socket.Close();
            }
            socket = new ServerSocketDevice(port);
            TelegramDevice dev = new TelegramDevice();
            dev.Device = socket;
            this.SetTeleDevice(dev);
            foreach (FullLoggerStub stub in loggerStubs)
            {
                stub.TelegramDevice = this.teleDevice;
            }
        }
        /// <summary>
        /// Only the filter's first id changes; the second stays 0. Stubs created later in
        /// SetLoggerSet take the same id from filter.OneID.
        /// </summary>
        public void SetFilter(int oneID)
        {
            filter.Set(oneID, 0);
            foreach (FullLoggerStub stub in loggerStubs)
            {
                stub.SetOneID(oneID);
            }
        }

        /// <summary>
        /// Polls the socket on each timer cycle. Nothing happens until SetToDefault has created a
        /// socket.
        /// </summary>
        public void Cycle(object sender, System.EventArgs args)
        {
            if (socket != null)
            {
                socket.Cycle();
            }
        }
        private double msStayAlive;

        public ILoggerSet LoggerSet
        {
            get { return loggerSet; }
            set { SetLoggerSet(value); }
        }
        /// <summary>
        /// Assigning the same set is a no-op. Otherwise the old stubs are detached from the device
        /// and every stub is rebuilt. Example: a set of three loggers gets channels 1, 2 and 3 in
        /// enumeration order, the order the proxy uses to match StayAlive counters. A null set
        /// throws in the foreach.
        /// </summary>
        private void SetLoggerSet(ILoggerSet _loggerSet)
        {
            if (loggerSet == _loggerSet)
            {
                return;
            }
            if (loggerSet!=null)
            {
                foreach (FullLoggerStub loggerStub in loggerStubs)
                {
                    loggerStub.TelegramDevice = null;
                }
            }
            loggerStubs.Clear();

            loggerSet = _loggerSet;
            int logChannel = StartChannel;
            foreach (ILogger logger in loggerSet)
            {
                FullLoggerStub stub = new FullLoggerStub(timer);
                stub.TelegramDevice = this.teleDevice;
                stub.Logger = logger;
                stub.IsStandAlone = false;
                stub.Channel = logChannel++;
                stub.SetOneID(filter.OneID);
                loggerStubs.Add(stub);
            }
            // Raising the generation number makes a proxy that is already defined accept the new
            // InitData instead of ignoring it as a repeat.
            counter++;
            this.OnLoggerSetChanged();
        }
        /// <summary>
        /// Called if the logger set changes through SetLoggerSet.
        /// Sends the InitTelegram to the slave side.
        /// </summary>
        private void OnLoggerSetChanged()
        {
            SendInitTelegram();
        }
        /// <summary>
        /// Writes the generation counter, the stub count, then each stub's channel and definitions,
        /// in the order HandleInitData reads them.
        /// </summary>
        private void SendInitTelegram()
        {
            if (teleDevice == null)
            {
                return;
            }
            Telegram tele = filter.Create((int)RemoteLoggerSetMessageType.InitData);
            Bytes bytes = new IXMETRA.IO.Bytes();

            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter oWriter = new OrderedBinaryWriter(writer);

            oWriter.WriteIntAsShort(counter);
            oWriter.WriteIntAsShort(loggerStubs.Count);

            foreach (FullLoggerStub stub in loggerStubs)
            {
                oWriter.WriteIntAsShort(stub.Channel);
                stub.WriteDefinitions(oWriter);
            }
            tele.Add(bytes);
            teleDevice.SendTelegram(tele);

        }
        /// <summary>
        /// Writes the stub count and then each stub's counter, in list order. The proxy pairs these
        /// counters with its loggers by index.
        /// </summary>
        private void SendStayAlive(object sender, System.EventArgs args)
        {
            if (teleDevice == null)
            {
                return;
            }

            Telegram tele = filter.Create((int)RemoteLoggerSetMessageType.StayAlive);
            Bytes bytes = new IXMETRA.IO.Bytes();

            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter oWriter = new OrderedBinaryWriter(writer);

            oWriter.WriteIntAsShort(loggerStubs.Count);

            foreach (FullLoggerStub stub in loggerStubs)
            {
                oWriter.WriteIntAsShort(stub.Counter);
            }
            tele.Add(bytes);
            teleDevice.SendTelegram(tele);

        }

        /// <summary>
        /// The generation of the logger set. It starts at 0 and becomes 1 after the first
        /// SetLoggerSet.
        /// </summary>
        int counter;

        ILoggerSet loggerSet;
        System.Collections.Generic.List<FullLoggerStub> loggerStubs;

        public const int StartChannel = 1;
        public const int ControlID = 0;

        Timer timer;
        ServerSocketDevice socket;
        TelegramDevice teleDevice;
        TelegramFilter filter;

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                SetTeleDevice(value);
            }
        }
        /// <summary>
        /// Moves the receive handler to the new device. Unlike SetToDefault, it does not repoint
        /// existing stubs.
        /// </summary>
        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            if (teleDevice == _teleDevice)
            {
                return;
            }
            if (teleDevice!=null)
            {
                teleDevice.TelegramReceived -= HandleTelegramReceived;
            }
            teleDevice = _teleDevice;
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }
        /// <summary>
        /// Only InitRequest is answered. The reply is the full InitData with the current counter,
        /// which a proxy already defined at that counter ignores.
        /// </summary>
        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
            {
                return;
            }
            RemoteLoggerSetMessageType messageType = (RemoteLoggerSetMessageType)telegram.Head.three;
            switch (messageType)
            {
                case RemoteLoggerSetMessageType.InitRequest:
                    SendInitTelegram();
                    break;
            }
        }
    }
}
