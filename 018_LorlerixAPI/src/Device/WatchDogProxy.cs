/*
 * Keeps a local copy of a remote watchdog's status codes, status and link state, fed by telegrams
 * from a TelegramDevice. The TelegramDevice setter hooks HandleTelegramReceived to the device, and
 * the owner must call Cycle repeatedly. Cycle and the handler share the isInit flag. While it is
 * false and the device is open, Cycle sends InitRequest telegrams. An Init telegram sets it to
 * true, which stops the requests and lets Status telegrams through. Closing or replacing the
 * device clears it, so the exchange starts again from an InitRequest.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Mirrors a watchdog served by a WatchDogStub. Cycle asks for the Init data every
    /// RequestInterval until it arrives. The link is Connected once Init has arrived over an open
    /// device, and LinkFailed when that device closes.
    /// </summary>
    public class WatchDogProxy : WatchDogBase
    {
        /// <summary>
        /// In milliseconds, compared against differences of Timer.AgeMS.
        /// </summary>
        public const int RequestInterval = 2000;

        TelegramDevice teleDevice;
        TelegramFilter filter;
        bool isInit;
        /// <summary>
        /// Starting at negative infinity makes the first age +Infinity, so the first Cycle over an
        /// open device sends an InitRequest at once.
        /// </summary>
        double lastInitRequestMS = double.NegativeInfinity;

        public WatchDogProxy()
            : base(false)
        {
            // The serving WatchDogStub starts with the same id pair; SetFilter must be called with
            // matching ids on both ends or no telegram passes either filter.
            filter = new TelegramFilter(66, 51);
        }

        public void SetFilter(int oneID, int twoID)
        {
            filter.Set(oneID, twoID);
        }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                // Returning here keeps the handler from being subscribed twice and keeps a
                // connected link from losing its Init.
                if (teleDevice == value)
                    return;
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                // A new device has to deliver its own Init before any Status telegram from it is
                // accepted.
                isInit = false;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        public void Cycle(object sender, EventArgs args)
        {
            bool open = teleDevice != null && teleDevice.IsOpen;
            if (!open)
            {
                // Clearing isInit while closed means a reopened device is asked for Init again
                // before status is trusted.
                isInit = false;
                // Only Connected changes to LinkFailed; any other link state is left as it is.
                if (Link == WatchDogLink.Connected)
                    SetLink(WatchDogLink.LinkFailed);
                return;
            }
            if (!isInit)
            {
                double age = Timer.AgeMS - lastInitRequestMS;
                // The age < 0 case covers a timer that has moved back. Example: last request at
                // 1000, now 3500 gives age 2500 > 2000, so it sends; now 2500 gives 1500, so it
                // waits.
                if (age > RequestInterval || age < 0)
                {
                    teleDevice.SendTelegram(filter.Create((int)RemoteWatchDogMessageType.InitRequest));
                    lastInitRequestMS = Timer.AgeMS;
                }
            }
        }

        void HandleTelegramReceived(Telegram telegram)
        {
            // Telegrams with other ids, or with no body to read, are ignored.
            if (!filter.Matches(telegram) || telegram.Body == null)
                return;
            try
            {
                BinaryReader reader = telegram.GetReader();
                switch ((RemoteWatchDogMessageType)telegram.Head.three)
                {
                    case RemoteWatchDogMessageType.Init:
                        // The Init body is an Int32 count, that many Bytes-encoded codes, then a
                        // UInt16 status, which is the order WatchDogStub.SendInit writes them.
                        int count = reader.ReadInt32();
                        string[] codes = new string[count];
                        for (int i = 0; i < count; i++)
                        {
                            Bytes code = new Bytes();
                            code.ReadFrom(reader);
                            codes[i] = code.DirectString();
                        }
                        // If reading the status below throws, the codes are already replaced but
                        // isInit and the link stay unchanged, so Cycle keeps requesting.
                        SetStatusCodes(codes);
                        ushort status = reader.ReadUInt16();
                        // Set only after the whole body has been read, so a truncated Init leaves
                        // the request loop running.
                        isInit = true;
                        SetLink(WatchDogLink.Connected);
                        SetStatus(status);
                        break;
                    case RemoteWatchDogMessageType.Status:
                        // A Status that arrives before Init is dropped.
                        if (isInit)
                            SetStatus(reader.ReadUInt16());
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
