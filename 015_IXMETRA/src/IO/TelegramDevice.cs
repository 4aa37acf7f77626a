/*
 * Turns a byte-level IDevice into a telegram channel. SetDevice hooks the wrapped device's byte
 * and open-state events. Incoming bytes go to a TelegramDecoder, which raises TelegramReceived.
 * SendTelegram encodes outgoing telegrams onto the device and then raises TelegramSent. IsOpen
 * follows the wrapped device and reports closed when none is attached, and subclasses can inject
 * telegrams into the receive path without bytes through PseudoTelegramReceived.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IXMETRA.IO {
    /// <summary>
    /// Device wrapping a low level device, that sends and
    /// receives Telegram objects
    /// </summary>
    public class TelegramDevice : ITelegramDevice {
        private EventHandler isOpenChanged;
        private EventHandler deviceChanged;

        private IDevice device;
        /// <summary>
        /// Receives every incoming byte batch and holds the TelegramReceived subscriber list.
        /// </summary>
        private TelegramDecoder decoder;
        private TelegramHandler telegramSent;
        private bool isOpen;

        /// <summary>
        /// Creator.
        /// </summary>
        public TelegramDevice ()
        {
            decoder = new TelegramDecoder();
            isOpen = false;
        }

        /// <summary>
        /// The wrapped low-level device.
        /// </summary>
        public IDevice Device {
            get {
                return device;
            }
            set {
                SetDevice(value);
            }
        }

        /// <summary>
        /// Device open state.
        /// </summary>
        public bool IsOpen {
            get {
                return isOpen;
            }
        }

        /// <summary>
        /// Handler of IsOpenChanged
        /// </summary>
        public event EventHandler IsOpenChanged {
            add {
                isOpenChanged = (EventHandler)Delegate.Combine(isOpenChanged, value);
            }
            remove {
                isOpenChanged = (EventHandler)Delegate.Remove(isOpenChanged, value);
            }
        }

        /// <summary>
        /// Handler of DeviceChanged.
        /// </summary>
        public event EventHandler DeviceChanged {
            add {
                deviceChanged = (EventHandler)Delegate.Combine(deviceChanged, value);
            }
            remove {
                deviceChanged = (EventHandler)Delegate.Remove(deviceChanged, value);
            }
        }

        /// <summary>
        /// Used by derived classes to call DeviceChange() handlers.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">Event args.</param>
        protected void OnDeviceChanged (object sender, EventArgs args)
        {
            EventHandler handler = deviceChanged;

            if (handler != null) {
                handler(sender, args);
            }
        }

        private void SetDevice (IDevice inDevice)
        {
            // Assigning the same device again does nothing and raises no DeviceChanged.
            if (device == inDevice) {
                return;
            }

            if (device != null) {
                device.OnBytes -= OnBytes;
                device.IsOpenChanged -= OnOpenChanged;
                // Reports closed before switching, so subscribers see a close and then, if the new
                // device is open, an open.
                SetIsOpen(false);
            }

            device = inDevice;

            if (device != null) {
                device.OnBytes += OnBytes;
                device.IsOpenChanged += OnOpenChanged;
                SetIsOpen(device.IsOpen);
            }

            // Raised on every actual change, including a change to null.
            OnDeviceChanged(this, EventArgs.Empty);
        }

        private void OnOpenChanged (object sender, EventArgs args)
        {
            // The null check covers an event that arrives after the device was cleared.
            if (device != null) {
                SetIsOpen(device.IsOpen);
            }
        }

        private void SetIsOpen (bool _isOpen)
        {
            if (isOpen == _isOpen) {
                return;
            }

            isOpen = _isOpen;

            EventHandler handler = isOpenChanged;

            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnBytes (Bytes bytes)
        {
            decoder.AddBytes(bytes);
        }

        public void SendTelegram (Telegram telegram)
        {
            if (device != null) {
                // Without a device the telegram is not encoded, but TelegramSent still fires
                // below.
                device.SendBytes(telegram.Encode());
            }

            OnTelegramSent(telegram);
        }

        public event TelegramHandler TelegramReceived {
            add {
                // Subscribers attach straight to the decoder, so they stay attached when the
                // wrapped device changes.
                decoder.TelegramReceived += value;
            }
            remove {
                decoder.TelegramReceived -= value;
            }
        }

        public event TelegramHandler TelegramSent {
            add {
                telegramSent += value;
            }
            remove {
                telegramSent -= value;
            }
        }

        protected void OnTelegramSent (Telegram telegram)
        {
            TelegramHandler handler = telegramSent;

            if (handler != null) {
                handler(telegram);
            }
        }

        protected void PseudoTelegramReceived (Telegram telegram)
        {
            // Delivers the telegram to TelegramReceived subscribers as if it had been decoded from
            // bytes.
            decoder.OnTelegramReceived(telegram);
        }
    }
}
