using System;

namespace Lorlerix.Device.VeltaVel
{
	#region TypeHolder
	/// <summary>
	/// defines a type holder for all primitive datatypes 
	/// </summary>
	/// <typeparam name="T">The type to be held, struct as we need to use and so Equals</typeparam>
	public struct TypeHolder<T> where T:struct
	{
		#region Public Fields

		/// <summary>
		/// the invalid value for this datatype
		/// </summary>
		public static T Invalid;
		#endregion

		#region Private Members

		/// <summary>
		/// This is the data being held
		/// </summary>
		private T data;

		#endregion

		#region ctor

		/// <summary>
		/// Invalid is a per-type static that stays default(T) until it is set. The static Decoder
		/// constructor sets it for short, int, float and double, so IsValid means nothing for these
		/// types before that runs.
		/// </summary>
		public TypeHolder(T t)
		{	   
			data = t;
		}

		public static implicit operator TypeHolder<T>(T t)
		{
			return new TypeHolder<T>(t);
		}
		
		public static implicit operator T(TypeHolder<T> holder)
		{
			return holder.data;
		}

		#endregion

		#region Public Properties

		/// <summary>
		///  Has this value been initialised. Not 100% convinced when we need this.
		/// </summary>
		public bool IsValid
		{
			// Validity is an equality test against the sentinel, so a real reading equal to
			// Invalid (for example -2e+10 for float or double) is reported as invalid.
			get { return !data.Equals(Invalid); }
		}

		/// <summary>
		/// get/set the value held
		/// </summary>
		public T Value
		{
			get { return data; }
			set { Set(value); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Reset to default value
		/// </summary>
		public void Reset()
		{
			// Reset stores default(T) rather than Invalid, so a reset holder still reports IsValid
			// as true unless Invalid is itself the default.
			data=default(T);		
		}

		/// <summary>
		/// set the value held
		/// </summary>
		public void Set(T t)
		{
			data = t;
		}
		
		/// <summary>
		/// returns a string representation
		/// </summary>
		public override string ToString()
		{
			if (IsValid) return data.ToString();
			else		 return "Invalid";
		}

		#endregion
	}
	#endregion
}
