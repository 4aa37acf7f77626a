/*
 * Client end of a telegram link that reproduces a remote device's message traffic locally. Once a
 * TelegramDevice is set, incoming telegrams that pass the filter are sorted by their message-type
 * field. State telegrams update HasDevice, and Received and Sent telegrams are decoded into
 * StdMessage and raised on the matching event. SendMessage works in the other direction, wrapping
 * a message in a SendMessage telegram. Cycle should be called regularly so that HasDevice falls to
 * false once the link is missing or closed.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// A remote device's message traffic: received and sent messages arrive as events, and
    /// SendMessage asks the remote side to send.
    /// </summary>
    public class DeviceDirectProxy : IDeviceDirect
    {
        public event MessageHandler MessageReceived;
        public event MessageHandler MessageSent;

        private TelegramDevice teleDevice;
        private TelegramFilter filter;

        public DeviceDirectProxy()
        {
            // These are the same ids that DeviceDirectStub uses by default, so a proxy and a stub
            // built with defaults match; changing them means calling SetFilter on both ends.
            filter = new TelegramFilter(66, 68);
        }

        public void SetFilter(int oneID, int twoID)
        {
            filter.Set(oneID, twoID);
        }

        /// <summary>
        /// True while the remote side reports a device attached.
        /// </summary>
        public bool HasDevice { get; private set; }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                // The same-instance check stops a second subscription to the same device, which
                // would raise every message twice.
                if (teleDevice == value)
                    return;
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        public void Cycle()
        {
            // HasDevice is only ever set to true by a State telegram; this clears it when no open
            // link exists.
            if (teleDevice == null || !teleDevice.IsOpen)
                HasDevice = false;
        }

        public void SendMessage(IMessage message)
        {
            if (teleDevice == null || message == null)
                return;
            Telegram telegram = filter.Create((int)RemoteDeviceDirectMessageType.SendMessage);
            OrderedBinaryWriter writer = telegram.Writer;
            // Uses the StdMessage layout that DeviceDirectStub decodes with StdMessage.ReadFrom.
            StdMessage.WriteTo(writer, message);
            writer.Close();
            teleDevice.SendTelegram(telegram);
        }

        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
                return;
            try
            {
                // The third head field carries the message type.
                RemoteDeviceDirectMessageType type = (RemoteDeviceDirectMessageType)telegram.Head.three;
                if (type == RemoteDeviceDirectMessageType.State)
                {
                    HasDevice = telegram.Reader.ReadBoolean();
                    return;
                }
                // Telegram types other than Received and Sent, and events with no subscribers, are
                // dropped here without decoding.
                MessageHandler handler = type == RemoteDeviceDirectMessageType.Received ? MessageReceived
                    : type == RemoteDeviceDirectMessageType.Sent ? MessageSent : null;
                if (handler == null)
                    return;
                StdMessage message = new StdMessage();
                // A message that fails to decode is not raised, and exceptions are swallowed so
                // that a bad telegram never reaches the TelegramDevice's event raiser.
                if (message.ReadFrom(telegram.Reader))
                    handler(message);
            }
            catch (Exception)
            {
            }
        }
    }
}
