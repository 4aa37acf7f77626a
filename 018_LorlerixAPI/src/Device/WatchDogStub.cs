/*
 * Publishes a local IWatchDog to the far end of a TelegramDevice, for a WatchDogProxy to mirror.
 * Attaching a watchdog subscribes to its StatusUpdated event and sends an Init at once. An
 * InitRequest from the proxy gets another Init, and each status update sends a Status telegram.
 * Both setters unsubscribe from the old object before they subscribe to the new one. Nothing is
 * sent while the device or the watchdog is null.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Serves a watchdog over a telegram device: answers an InitRequest with the status codes and
    /// status (Init), and sends every status update (Status).
    /// </summary>
    public class WatchDogStub
    {
        TelegramDevice teleDevice;
        TelegramFilter filter;
        IWatchDog watchDog;

        public WatchDogStub()
        {
            // Same default ids as WatchDogProxy; both ends must keep the same pair.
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
                // Returning on the same device prevents a second subscription.
                if (teleDevice == value)
                    return;
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        public IWatchDog WatchDog
        {
            get { return watchDog; }
            set
            {
                // The same check stops a repeated assignment from adding a second handler and
                // sending a needless Init.
                if (watchDog == value)
                    return;
                if (watchDog != null)
                    watchDog.StatusUpdated -= HandleStatusUpdated;
                watchDog = value;
                if (watchDog != null)
                {
                    watchDog.StatusUpdated += HandleStatusUpdated;
                    // If no device is set yet, this sends nothing; the proxy's InitRequest brings
                    // the Init later.
                    SendInit();
                }
            }
        }

        void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
                return;
            // Only InitRequest is answered; every other message type with these ids is ignored.
            if ((RemoteWatchDogMessageType)telegram.Head.three == RemoteWatchDogMessageType.InitRequest)
                SendInit();
        }

        void HandleStatusUpdated(object sender, EventArgs args)
        {
            if (teleDevice == null || watchDog == null)
                return;
            Telegram telegram = filter.Create((int)RemoteWatchDogMessageType.Status);
            // The status is the whole body; the proxy reads it with ReadUInt16.
            telegram.GetWriter(2).Write(watchDog.Status);
            teleDevice.SendTelegram(telegram);
        }

        void SendInit()
        {
            if (teleDevice == null || watchDog == null)
                return;
            Telegram telegram = filter.Create((int)RemoteWatchDogMessageType.Init);
            System.IO.BinaryWriter writer = telegram.GetWriter(64);
            // Null status codes go out as a count of 0, which the proxy reads as an empty array.
            string[] codes = watchDog.StatusCodes ?? new string[0];
            // The count comes first, then each code, then the status, matching the read order in
            // WatchDogProxy.
            writer.Write(codes.Length);
            foreach (string code in codes)
                new Bytes(code).WriteTo(writer);
            writer.Write(watchDog.Status);
            teleDevice.SendTelegram(telegram);
        }
    }
}
