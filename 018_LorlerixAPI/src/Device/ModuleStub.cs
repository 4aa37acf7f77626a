/*
 * Server end that publishes a local IModuleInformation to ModuleProxy. It answers each Request
 * telegram with a Data telegram, and sends a Data telegram unasked whenever one of five
 * detail-change events fires, so the proxy stays current after its first reply. Each Data telegram
 * carries the slot and the five text details in a fixed order.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Serves a module's details over telegrams: on request and whenever a detail changes.
    /// </summary>
    public class ModuleStub
    {
        private TelegramDevice teleDevice;
        private TelegramFilter filter;
        private IModuleInformation module;

        public ModuleStub()
        {
            // These ids must match ModuleProxy's filter; the defaults are the same.
            filter = new TelegramFilter(66, 77);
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
                if (teleDevice == value)
                    return;
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        public IModuleInformation Module
        {
            get { return module; }
            set
            {
                // Event handlers move from the old module to the new one; the new module is not
                // sent until a request or a change arrives.
                if (module == value)
                    return;
                if (module != null)
                {
                    module.DisplayNameChanged -= SendData;
                    module.SerialNumberChanged -= SendData;
                    module.FirmwareVersionChanged -= SendData;
                    module.BootloaderVersionChanged -= SendData;
                    module.DecoderVersionChanged -= SendData;
                }
                module = value;
                if (module != null)
                {
                    // Any single change re-sends the whole set. Slot is not among the subscribed
                    // events, so a slot change alone sends nothing.
                    module.DisplayNameChanged += SendData;
                    module.SerialNumberChanged += SendData;
                    module.FirmwareVersionChanged += SendData;
                    module.BootloaderVersionChanged += SendData;
                    module.DecoderVersionChanged += SendData;
                }
            }
        }

        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
                return;
            // Telegrams of other types that pass the filter are ignored.
            if ((ModuleMessageType)telegram.Head.three == ModuleMessageType.Request)
                SendData();
        }

        private void SendData()
        {
            // Requests and changes that arrive while either end is missing are dropped, not
            // deferred.
            if (teleDevice == null || module == null)
                return;
            Telegram telegram = filter.Create((int)ModuleMessageType.Data);
            OrderedBinaryWriter writer = telegram.Writer;
            writer.Write(module.Slot);
            // Null details are written as empty strings, because BinaryWriter.Write(string) throws
            // on null.
            writer.Write(module.DisplayName ?? "");
            writer.Write(module.SerialNumber ?? "");
            writer.Write(module.FirmwareVersion ?? "");
            writer.Write(module.BootloaderVersion ?? "");
            writer.Write(module.DecoderVersion ?? "");
            writer.Close();
            teleDevice.SendTelegram(telegram);
        }
    }
}
