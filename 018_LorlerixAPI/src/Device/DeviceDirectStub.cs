/*
 * Server end of the link DeviceDirectProxy talks to. It listens to a local IDeviceDirect's
 * MessageReceived and MessageSent events and forwards each message as a Received or Sent telegram.
 * In the other direction, it decodes SendMessage telegrams and passes them to the device. Cycle
 * sends a State telegram at most once every StateInterval milliseconds, telling the proxy whether
 * a device is attached. Both setters move the event subscriptions from the old object to the new
 * one, so swapping either the device or the link needs no other cleanup.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Relays a device's received and sent messages to the remote side and sends the messages
    /// the remote side asks for.
    /// </summary>
    public class DeviceDirectStub
    {
        private TelegramDevice teleDevice;
        private TelegramFilter filter;
        private IDeviceDirect device;

        public DeviceDirectStub()
        {
            // These must be the same ids the proxy uses; the defaults match DeviceDirectProxy's
            // defaults.
            filter = new TelegramFilter(66, 68);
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

        public IDeviceDirect Device
        {
            get { return device; }
            set
            {
                // Unhooking the old device first means a replaced device's messages are no longer
                // forwarded.
                if (device == value)
                    return;
                if (device != null)
                {
                    device.MessageReceived -= HandleMessageReceived;
                    device.MessageSent -= HandleMessageSent;
                }
                device = value;
                if (device != null)
                {
                    device.MessageReceived += HandleMessageReceived;
                    device.MessageSent += HandleMessageSent;
                }
            }
        }

        /// <summary>
        /// Reports whether a device is attached, so the remote side knows messages can flow.
        /// </summary>
        public void Cycle()
        {
            if (teleDevice == null)
                return;
            // lastStateMS starts at negative infinity, so age is infinite and the first Cycle
            // sends at once. For example, with the last send at 1000 and AgeMS now 6500, age is
            // 5500, which is over 5000, so a State telegram goes out. A negative age, meaning the
            // timer went backwards, also forces a send.
            double age = IXMETRA.Timer.AgeMS - lastStateMS;
            if (age > StateInterval || age < 0)
            {
                Telegram telegram = filter.Create((int)RemoteDeviceDirectMessageType.State);
                OrderedBinaryWriter writer = telegram.Writer;
                // Reports only whether a Device object is set, not whether that device is open or
                // working.
                writer.Write(device != null);
                writer.Close();
                teleDevice.SendTelegram(telegram);
                lastStateMS = IXMETRA.Timer.AgeMS;
            }
        }

        public const int StateInterval = 5000;
        private double lastStateMS = double.NegativeInfinity;

        private void HandleTelegramReceived(Telegram telegram)
        {
            // With no device attached, send requests are dropped rather than queued.
            if (!filter.Matches(telegram) || device == null)
                return;
            // The proxy only sends SendMessage here; the other types are what this stub sends out
            // itself.
            if ((RemoteDeviceDirectMessageType)telegram.Head.three != RemoteDeviceDirectMessageType.SendMessage)
                return;
            StdMessage message = new StdMessage();
            if (message.ReadFrom(telegram.Reader))
                device.SendMessage(message);
        }

        private void HandleMessageReceived(IMessage message)
        {
            Send(RemoteDeviceDirectMessageType.Received, message);
        }

        private void HandleMessageSent(IMessage message)
        {
            Send(RemoteDeviceDirectMessageType.Sent, message);
        }

        /// <summary>
        /// Messages raised while no link is set are lost, because nothing buffers them.
        /// </summary>
        private void Send(RemoteDeviceDirectMessageType type, IMessage message)
        {
            if (teleDevice == null || message == null)
                return;
            Telegram telegram = filter.Create((int)type);
            OrderedBinaryWriter writer = telegram.Writer;
            StdMessage.WriteTo(writer, message);
            writer.Close();
            teleDevice.SendTelegram(telegram);
        }
    }
}
