/*
 * Client end that copies a remote module's details into this ModuleInformation. Cycle, meant to be
 * hooked to a periodic event, sends a Request telegram every RequestInterval milliseconds until
 * the first Data telegram arrives and sets IsInitialised. After that it stops asking, and relies
 * on ModuleStub sending Data whenever a detail changes. Setting a new TelegramDevice clears
 * IsInitialised, so the details are requested again over the new link.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Mirrors a remote module's details; Cycle asks for them until they have arrived once,
    /// and later changes are pushed by the stub.
    /// </summary>
    public class ModuleProxy : ModuleInformation
    {
        public const int RequestInterval = 2000;

        private TelegramDevice teleDevice;
        private TelegramFilter filter;
        private bool isInit;
        /// <summary>
        /// Negative infinity makes the first age infinite, so the first Cycle sends a request at
        /// once.
        /// </summary>
        private double lastRequestMS = double.NegativeInfinity;

        public ModuleProxy()
        {
            filter = new TelegramFilter(66, 77);
        }

        public void SetFilter(int oneID, int twoID)
        {
            filter.Set(oneID, twoID);
        }

        public bool IsInitialised
        {
            get { return isInit; }
        }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                if (teleDevice == value)
                    return;
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                // Details from an old link may not describe the module behind the new one, so
                // requesting starts over.
                isInit = false;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        public void Cycle(object sender, EventArgs args)
        {
            if (isInit || teleDevice == null)
                return;
            // For example, with the last request at 3000 and AgeMS now 5500, age is 2500, which is
            // over 2000, so a request is sent. A negative age from a timer reset also sends.
            double age = IXMETRA.Timer.AgeMS - lastRequestMS;
            if (age > RequestInterval || age < 0)
            {
                teleDevice.SendTelegram(filter.Create((int)ModuleMessageType.Request));
                lastRequestMS = IXMETRA.Timer.AgeMS;
            }
        }

        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram) || (ModuleMessageType)telegram.Head.three != ModuleMessageType.Data)
                return;
            try
            {
                // Fields are read into locals first, so a short telegram throws before any
                // property changes. The swallowed exception leaves isInit unset, and Cycle keeps
                // requesting.
                OrderedBinaryReader reader = telegram.Reader;
                int slot = reader.ReadInt32();
                string displayName = reader.ReadString();
                string serialNumber = reader.ReadString();
                string firmwareVersion = reader.ReadString();
                string bootloaderVersion = reader.ReadString();
                string decoderVersion = reader.ReadString();
                // The read order must match the write order in ModuleStub.SendData.
                Slot = slot;
                DisplayName = displayName;
                SerialNumber = serialNumber;
                FirmwareVersion = firmwareVersion;
                BootloaderVersion = bootloaderVersion;
                DecoderVersion = decoderVersion;
                isInit = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
