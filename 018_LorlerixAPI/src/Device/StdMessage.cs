/*
 * A device message holding a description, a creation timestamp and a content buffer, with a flat
 * binary form. The static WriteTo and BytesRequiredFor apply the same layout to any IMessage,
 * which lets the telegram stubs and proxies send messages of other classes. Decoding always yields
 * a StdMessage. The layout is a length-prefixed description string, the timestamp's ticks as a
 * long, and then the content in its own flat form.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// A device message: a description, the time it was made and its bytes. It flattens as the
    /// description, the timestamp ticks and the content.
    /// </summary>
    public class StdMessage : ICheckedMessage, IFlattenable
    {
        private string description;
        private DateTime timeStamp;
        /// <summary>
        /// Content is never null; constructors add to this buffer rather than replace it.
        /// </summary>
        private Bytes content = new Bytes();

        public StdMessage()
            : this("")
        {
        }

        public StdMessage(string description)
        {
            this.description = description ?? "";
            // The timestamp is the local time when the message was constructed.
            timeStamp = DateTime.Now;
        }

        public StdMessage(string description, Bytes bytes)
            : this(description)
        {
            if (bytes != null)
            {
                content.Add(bytes);
            }
        }

        public StdMessage(string description, byte[] bytes)
            : this(description)
        {
            if (bytes != null)
            {
                content.Add(bytes);
            }
        }

        /// <summary>
        /// Copies another message's description, timestamp and bytes.
        /// </summary>
        public StdMessage(IMessage message)
        {
            // Keeps the source's timestamp rather than taking the current time.
            description = message.Description ?? "";
            timeStamp = message.TimeStamp;
            if (message.Content != null)
            {
                content.Add(message.Content);
            }
        }

        public string Description
        {
            get { return description; }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
        }

        public Bytes Content
        {
            get { return content; }
        }

        /// <summary>
        /// Always true here; subclasses that check their content can override it.
        /// </summary>
        public virtual bool IsValid
        {
            get { return true; }
        }

        public void AddBytes(params byte[] bytes)
        {
            content.Add(bytes);
        }

        public void Add(Bytes bytes)
        {
            content.Add(bytes);
        }

        public void Add(string text)
        {
            content.Add(text);
        }

        public int BytesRequired
        {
            get { return BytesRequiredFor(this); }
        }

        /// <summary>
        /// Size is the flattened description plus 8 bytes for the ticks plus the content's
        /// flattened size. A null description or null content counts as empty, the same way WriteTo
        /// writes them.
        /// </summary>
        public static int BytesRequiredFor(IMessage message)
        {
            Bytes bytes = message.Content ?? new Bytes();
            return Flattenable.BytesRequired(message.Description ?? "") + sizeof(long) + bytes.BytesRequired;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Values go into locals and are assigned only after every read has succeeded, so a
                // failed read leaves the message unchanged.
                string newDescription = reader.ReadString();
                // Only the ticks are stored, so the decoded DateTime has Kind Unspecified whatever
                // Kind the original had.
                DateTime newTime = new DateTime(reader.ReadInt64());
                Bytes newContent = new Bytes();
                if (!newContent.ReadFrom(reader))
                {
                    return false;
                }
                description = newDescription;
                timeStamp = newTime;
                content = newContent;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            WriteTo(writer, this);
        }

        /// <summary>
        /// Writes any message in the StdMessage layout.
        /// </summary>
        public static void WriteTo(BinaryWriter writer, IMessage message)
        {
            // Null description and null content are written as empty, so ReadFrom never sees a
            // missing field.
            writer.Write(message.Description ?? "");
            writer.Write(message.TimeStamp.Ticks);
            (message.Content ?? new Bytes()).WriteTo(writer);
        }

        public bool Decode(Bytes bytes)
        {
            return ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            // Setting capacity up front from BytesRequired means the buffer does not need to grow
            // during the write.
            bytes.Capacity = BytesRequired;
            OrderedBinaryWriter writer = new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        public override string ToString()
        {
            return description + " [" + content.ToString() + "]";
        }
    }
}
