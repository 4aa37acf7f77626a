/*
 * Turns a client socket connection to a host and port into a message device. Outgoing messages are
 * written as raw bytes, and MessageSent subscribers are told afterwards. Each incoming chunk of
 * bytes is wrapped in a StdMessage and raised through MessageReceived, and the socket's send
 * notifications are passed on as OnSendBytes. The owner must call Cycle regularly to drive the
 * socket, and Dispose closes it and drops every handler.
 */
using System;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.LD6.Infrastructure.Firmware.Proxies
{
    public class DirectCommissionDevice : IDeviceDirect, IDeviceListener
    {
        //
        // Fields
        public event EventHandler<BytesSentEventArgs> OnSendBytes;
        /// <summary>
        /// Backing delegates for the custom MessageReceived and MessageSent events; Dispose sets
        /// both to null.
        /// </summary>
        private MessageHandler MessageReceivedHandler;
        private MessageHandler MessageSentHandler;
        private CheckedClientSocketDevice directConnection;
        //
        // Constructors
        //
        public DirectCommissionDevice(string host, int port)
        {
            directConnection = new CheckedClientSocketDevice(host, port);
            if (directConnection != null)
            {
                // These subscriptions are removed in Dispose, so after disposal the socket no
                // longer calls back into this object.
                directConnection.OnSendBytes += this.BytesSent;
                directConnection.OnBytes += this.OnBytes;
            }
        }

        //
        // Methods
        //
        public void Dispose()
        {
            if (directConnection != null)
            {
                directConnection.Close();
                directConnection.OnSendBytes -= this.BytesSent;
                directConnection.OnBytes -= this.OnBytes;
                this.MessageReceivedHandler = null;
                this.MessageSentHandler = null;
            }
        }

        public bool IsOpen
        {
            get
            {
                return (
                    (directConnection != null) &&
                    (directConnection.IsOpen)
                );
            }
        }

        /// <summary>
        /// The bytes are written first, and MessageSent subscribers hear of the message only after
        /// SendBytes returns; an exception from the socket skips the notification.
        /// </summary>
        public void SendMessage(IMessage message)
        {
            directConnection.SendBytes(message.Content);
            if (MessageSentHandler != null)
            {
                MessageSentHandler(message);
            }
        }

        //
        // Events
        //
        public event MessageHandler MessageReceived
        {
            // Synchronized locks on this instance, so adding and removing handlers on different
            // threads cannot interleave.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                MessageReceivedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                MessageReceivedHandler -= value;
            }
        }

        public event MessageHandler MessageSent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                MessageSentHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                MessageSentHandler -= value;
            }
        }

        /// <summary>
        /// Every chunk the socket delivers becomes exactly one message; no framing or splitting
        /// into lines happens here.
        /// </summary>
        private void OnBytes(Bytes bytes)
        {
            if (MessageReceivedHandler != null)
            {
                MessageReceivedHandler(new StdMessage("Received message", bytes));
            }
        }

        private void BytesSent(global::IXMETRA.IO.Bytes bytes)
        {
            if (OnSendBytes != null)
            {
                OnSendBytes(this, new BytesSentEventArgs(bytes));
            }
        }

        /// <summary>
        /// The sender and e parameters are ignored; the signature only lets this method be attached
        /// as an event handler.
        /// </summary>
        public void Cycle(object sender, EventArgs e)
        {
            directConnection.Cycle();
        }
    }

    /// <summary>
    /// Carries the raw bytes reported by the socket's send notification.
    /// </summary>
    public class BytesSentEventArgs : EventArgs
    {
        public BytesSentEventArgs(global::IXMETRA.IO.Bytes b)
        {
            Message = b;
        }
        public global::IXMETRA.IO.Bytes Message { get; private set; }
    }
}
