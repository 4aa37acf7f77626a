using System;
using System.Runtime.Serialization;
#if !NOSECURITYPERMISSION
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;
#endif // NOSECURITYPERMISSION

namespace IXMETRA
{
	/// <summary>
	/// Provides a simple class to use when defining events that provide only a single value.
	/// </summary>
	[Serializable]
	public class ValueArgs<T> : EventArgs, ISerializable
	{
		private T value;

		/// <summary>
		/// Initializes a new instance of the ValueArgs class, storing the
		/// specified value.
		/// </summary>
		/// <param name="_value">The value to store in the ValueArgs structure.</param>
		public ValueArgs(T _value)
		{
			value = _value;
		}

		public T Value 
		{
			get {  return value; }
		}

		/// <summary>
		/// Checks to see if an object is ValueArgs, and if so extracts the value.
		/// It is common that an event provides a sender object but no arg object.
		/// </summary>
		/// <returns>True if the args is ValueArgs and value is valid.</returns>
		public static bool TryGetValue(EventArgs args, out T value)
		{
			ValueArgs<T> value2 = args as ValueArgs<T>;
			if (value2 == null)
			{
				value = default(T);
				return false;
			}
			value = value2.Value;
			return true;
		}

		/// <summary>
		/// Implements the ISerializable interface and returns the data needed to serialize the message.
		/// </summary>
#if !NOSECURITYPERMISSION
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
#endif // NOSECURITYPERMISSION
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("value", value);
		}

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		protected ValueArgs(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");  
			value = (T) info.GetValue("value", typeof(T));
		}

	}
}
