using System;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Direct access to a receiver link: bytes from the device go through the parser, and each
    /// message it recognises is reported as received; bytes sent to the device are reported as
    /// sent. Messages sent through SendMessage are handed to ExternalMessage for the owner to
    /// send in the receiver's own form.
    /// </summary>
    public class SimpleDeviceDirect : IDeviceDirect
    {
        private IDevice device;
        private IMessageParser parser;

        public event MessageHandler MessageReceived;
        public event MessageHandler MessageSent;
        public event MessageHandler ExternalMessage;

        public IMessageParser Parser
        {
            get { return parser; }
            set
            {
                if (parser == value)
                    return;
                if (parser != null)
                    parser.OnMessage -= HandleMessage;
                parser = value;
                if (parser != null)
                    parser.OnMessage += HandleMessage;
            }
        }

        public IDevice Device
        {
            get { return device; }
            set
            {
                if (device == value)
                    return;
                if (device != null)
                {
                    device.OnBytes -= HandleBytes;
                    device.OnSendBytes -= HandleSendBytes;
                }
                device = value;
                if (device != null)
                {
                    device.OnBytes += HandleBytes;
                    device.OnSendBytes += HandleSendBytes;
                }
            }
        }

        public void SendMessage(IMessage message)
        {
            MessageHandler handler = ExternalMessage;
            if (handler != null)
                handler(message);
        }

        private void HandleBytes(Bytes bytes)
        {
            if (parser != null)
                parser.Parse(bytes);
        }

        private void HandleMessage(IMessage message)
        {
            MessageHandler handler = MessageReceived;
            if (handler != null)
                handler(message);
        }

        private void HandleSendBytes(Bytes bytes)
        {
            MessageHandler handler = MessageSent;
            if (handler != null)
                handler(new StdMessage("Sent", bytes.Clone()));
        }
    }
}
