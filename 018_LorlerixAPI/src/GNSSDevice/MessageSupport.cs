/*
 * Holds a GNSS message's name, whether the device supports it and whether it is enabled, and
 * converts that state to and from a compact binary record. Changing IsEnabled raises
 * IsEnabledChanged with a ValueArgs<bool> carrying the new flag. The record is the name as a
 * length-prefixed string, then the supported flag, then the enabled flag only when the message is
 * supported. ReadFrom and WriteTo must keep to that order.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
    public class MessageSupport : IMessageSupportConfig
    {
        /// <summary>
        /// A message created from a name alone defaults to supported but disabled.
        /// </summary>
        public MessageSupport(string _name)
        {
            this.name = _name;
            this.isSupported = true;
            this.isEnabled = false;
        }

        public MessageSupport(string _name, bool _isSupported, bool _isEnabled)
        {
            this.name = _name;
            this.isSupported = _isSupported;
            this.isEnabled = _isEnabled;
        }

        public MessageSupport(IMessageSupportConfig config)
        {
            this.name = config.Name;
            this.isSupported = config.IsSupported;
            this.isEnabled = config.IsEnabled;
        }

        public string Name { get { return this.name; } }

        public bool IsSupported { get { return this.isSupported; } }

        public bool IsEnabled
        {
            set
            {
                // Setting the same value returns early, so no event fires.
                if (value == this.isEnabled)
                {
                    return;
                }

                this.isEnabled = value;
                this.OnIsEnabledChanged();
            }
            get { return this.isEnabled; }
        }

        private EventHandler enabledChanged;

        public event EventHandler IsEnabledChanged
        {
            add { this.enabledChanged += value; }
            remove { this.enabledChanged -= value; }
        }

        public void OnIsEnabledChanged()
        {
            EventHandler listeners = this.enabledChanged;

            if (listeners != null)
            {
                listeners(this, new ValueArgs<bool>(this.isEnabled));
            }
        }

        public int BytesRequired
        {
            get
            {
                // Sets the capacity used by Encode; for the name "GGA" it gives 2 + 3 + 2 = 7
                // bytes.
                return 2 + this.name.Length + 2;
            }
        }

        public bool Decode(Bytes bytes)
        {
            // Create a new BytesReader for the byte array

            Stream stream = new BytesReader(bytes);

            // Create an OrderedBinaryReader for this stream

            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

            // Read from this reader

            return this.ReadFrom(reader);
        }

        public Bytes Encode()
        {
            // Create the Bytes array object

            Bytes bytes = new Bytes();

            // Set the initial capacity of the byte array

            bytes.Capacity = this.BytesRequired;

            // Create a new BytesWriter for the byte array

            Stream stream = new BytesWriter(bytes);

            // Create an OrderedBinaryWriter for this stream

            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

            // Write to this writer

            this.WriteTo(writer);

            return bytes;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                this.name = reader.ReadString();
                this.isSupported = reader.ReadBoolean();

                // Unsupported records carry no enabled byte, and reading one anyway would shift
                // every following field.
                if (this.isSupported)
                {
                    // Sets through the property, so listeners get IsEnabledChanged when the read
                    // value differs from the current one.
                    this.IsEnabled = reader.ReadBoolean();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(this.name);
            writer.Write(this.isSupported);

            if (this.isSupported)
            {
                writer.Write(this.IsEnabled);
            }
        }

        private string name;
        private bool isSupported;
        private bool isEnabled;
    }
}
