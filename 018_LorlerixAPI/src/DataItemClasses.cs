using System;
using System.Globalization;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// A device value. Setting Value from outside raises ValueChanged and ChangedFromOutside, so
    /// the owner can send it to the device; the owner writes device replies with
    /// InternalSetValue, which raises ValueChanged only.
    /// </summary>
    public class DataItem<T> : IDataItemConfig<T>
    {
        T value;

        public DataItem() : this(default(T), string.Empty) { }
        public DataItem(T value) : this(value, string.Empty) { }
        public DataItem(T value, string units)
        {
            this.value = value;
            Units = units;
            IsSupported = true;
        }

        public event EventHandler ValueChanged;
        public event EventHandler ChangedFromOutside;

        public bool IsSupported { get; set; }
        public string Units { get; set; }

        public T Value
        {
            get { return value; }
            set
            {
                InternalSetValue(value);
                EventHandler handler = ChangedFromOutside;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        public void InternalSetValue(T newValue)
        {
            value = newValue;
            EventHandler handler = ValueChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public T CloneValue()
        {
            ICloneable c = value as ICloneable;
            return c != null ? (T)c.Clone() : value;
        }

        #region IFlattenable Members

        public int BytesRequired { get { return Encode().Length; } }

        public bool Decode(Bytes bytes)
        {
            return ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            WriteTo(new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC));
            return bytes;
        }

        /// <summary>
        /// Layout: supported flag, then the value in its own flat form, or as invariant text for
        /// numbers, strings and enumerations.
        /// </summary>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                bool supported = reader.ReadBoolean();
                object boxed = value;
                if (typeof(IFlattenable).IsAssignableFrom(typeof(T)))
                {
                    if (boxed == null) boxed = Activator.CreateInstance<T>();
                    if (!((IFlattenable)boxed).ReadFrom(reader)) return false;
                }
                else
                {
                    Bytes text = new Bytes();
                    if (!text.ReadFrom(reader)) return false;
                    string s = text.DirectString();
                    if (typeof(T).IsEnum) boxed = Enum.Parse(typeof(T), s);
                    else boxed = Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
                }
                IsSupported = supported;
                InternalSetValue((T)boxed);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(IsSupported);
            IFlattenable flat = value as IFlattenable;
            if (flat != null)
                flat.WriteTo(writer);
            else
                new Bytes(Convert.ToString(value, CultureInfo.InvariantCulture)).WriteTo(writer);
        }

        #endregion
    }

    /// <summary>
    /// A value the device does not have: IsSupported is false and the value stays default.
    /// </summary>
    public class NotSupportedDataItem<T> : DataItem<T>
    {
        public NotSupportedDataItem()
        {
            IsSupported = false;
        }
    }
}
