using System;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA;
using System.IO;

namespace Lorlerix.API
{
	/// <summary>
	/// A base multi-purpose position controller which has a variety of configurability
	/// </summary>
	/// <typeparam name="T">The type of the feature value</typeparam>
	public abstract class PositionFeature<T> : IPositionFeature, IRegularClass<IPositionFeature>, ICloneable, IFlattenable
	{
		/// <summary>
		/// An exception raised by a position feature
		/// </summary>
		public class Exception : SystemException
		{
			private int ident;
			public Exception(int _ident, string _desc)
				: base(_desc)
			{
				ident = _ident;
			}
			private int FeatureIdent
			{
				get
				{
					return ident;
				}
			}
		}		

		/// <summary>
		/// Class default constructor
		/// </summary>
		public PositionFeature()
		{
			t = default(T);
		}
		/// <summary>
		/// Class specific constructor
		/// </summary>
		/// <param name="_t">The value</param>
		public PositionFeature(T _t)
		{
			t = _t;
		}

		/// <summary>
		/// By default the PositionController will return true
		/// </summary>
		public bool IsSupported
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// A unique identifier for this feature
		/// </summary>
		public abstract int TypeID
		{
			get;
		}

		/// <summary>
		/// A description of this feature
		/// </summary>
		public abstract string Description
		{
			get;
		}

		/// <summary>
		/// Create a new instance of this position controller with default state
		/// </summary>
		/// <returns>The new position controller</returns>
		public abstract IPositionFeature CreateDefault();

		/// <summary>
		/// Create a new instance of the position controller identical to this
		/// </summary>
		/// <returns>The new position controller</returns>
		public abstract IPositionFeature Clone();

		/// <summary>
		/// Copy the state from an existing and identical feature
		/// </summary>
		/// <param name="toCopy">The feature to copy</param>
		public abstract void Copy(IPositionFeature toCopy);

		/// <summary>
		/// Reset the state to default state
		/// </summary>
		public abstract void SetToDefault();

		/// <summary>
		/// Get or set the value of this feature
		/// </summary>
		public T Value
		{
			get
			{
				return t;
			}
			set
			{
				// Routed through the virtual SetValue so subclasses can copy in place and still
				// raise ValueChanged.
				SetValue(value);
			}
		}

		/// <summary>
		/// The value of this feature
		/// </summary>
		private T t;

		public virtual void SetValue(T value)
		{
			t = value;
			OnValueChanged();
		}

		/// <summary>
		/// Sets the value without raising ValueChanged, for use during construction.
		/// </summary>
		protected void AssignValue(T value)
		{
			t = value;
		}

		protected void OnValueChanged()
		{
			EventHandler handler = this.handler;
			if (handler != null)
			{
				handler(this, new ValueArgs<T>(t));
			}
		}

		/// <summary>
		/// The number of bytes required by a safe encode operation - n change in value occurred
		/// </summary>
		public abstract int BytesRequired
		{
			get;
		}

		public event EventHandler ValueChanged
		{
			add
			{
				this.handler += value;
			}
			remove
			{
				this.handler -= value;
			}
		}

		public abstract bool ReadFrom(BinaryReader reader);
		public abstract void WriteTo(BinaryWriter writer);

		private EventHandler handler = null;

		object ICloneable.Clone()
		{
			return Clone();
		}

		public bool Decode(Bytes bytes)
		{
			Stream readStream = new BytesReader(bytes);
			// Bytes are read in the same order that Encode writes them.
			OrderedBinaryReader reader = new OrderedBinaryReader(readStream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public Bytes Encode()
		{
			Bytes encode = new Bytes();
			// Capacity is only presized from BytesRequired; WriteTo decides the actual length.
			encode.Capacity = BytesRequired;
			Stream writeStream = new BytesWriter(encode);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(writeStream, ByteOrder.PC);
			WriteTo(writer);
			return encode;
		}

	}

	/// <summary>
	/// Position feature based upon an existing regular class type
	/// </summary>
	/// <typeparam name="T">The regular class type</typeparam>
	public class RegularPositionFeature<T> : PositionFeature<T> where T : IRegularClass<T>, IFlattenable, new()
	{
		private int typeID;
		private string desc;

		public RegularPositionFeature(int _typeID, string _desc)
		{
			typeID = _typeID;
			desc = _desc;
			AssignValue(new T());
			// The inner value is created once and then mutated in place by later sets and copies.
			Value.SetToDefault();
		}

		public RegularPositionFeature(int _typeID, string _desc, IPositionFeature toCopy)
		{
			typeID = _typeID;
			desc = _desc;
			AssignValue(new T());
			// Throws InvalidCastException if toCopy is not a PositionFeature of the same T.
			Copy(toCopy);
		}

		public override int TypeID
		{
			get
			{
				return typeID;
			}
		}

		public override string Description
		{
			get
			{
				return desc;
			}
		}

		public override IPositionFeature CreateDefault()
		{
			return new RegularPositionFeature<T>(typeID, desc);
		}

		public override IPositionFeature Clone()
		{
			return new RegularPositionFeature<T>(typeID, desc, this);
		}

		public override void SetValue(T value)
		{
			// Copies into the existing instance rather than storing the reference, so the caller's
			// object is never shared with this feature.
			Value.Copy(value);
			OnValueChanged();
		}

		public override void Copy(IPositionFeature toCopy)
		{
			PositionFeature<T> instance = (PositionFeature<T>)toCopy;
			// Copy does not raise ValueChanged, unlike SetValue.
			Value.Copy(instance.Value);
		}

		public override void SetToDefault()
		{
			Value.SetToDefault();
		}

		public override int BytesRequired
		{
			get
			{
				return Value.BytesRequired;
			}
		}

		public override bool ReadFrom(BinaryReader reader)
		{
			return Value.ReadFrom(reader);
		}

		public override void WriteTo(BinaryWriter writer)
		{
			Value.WriteTo(writer);
		}
	}

}
