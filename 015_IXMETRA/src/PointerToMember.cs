/*
 * Gives typed access to a public property or field of HostT that is found by name once, at
 * construction. A property must have the type MemberT. A field must have exactly that type, or the
 * constructor throws InvalidOperationException. Get and Set then use reflection for each call, and
 * they throw the same exception when the property has no getter or no setter.
 */
using System;
using System.Reflection;

namespace IXMETRA
{
	public class PointerToMember<HostT, MemberT>
	{
		/// <summary>
		/// Static fields of a generic class are separate for each HostT and MemberT pair.
		/// </summary>
		static public Type HostType = typeof(HostT);
		static public Type MemberType = typeof(MemberT);

		private bool isProperty;
		
		private PropertyInfo propertyInfo;
		private FieldInfo	 fieldInfo;

		//	Constructor

		public PointerToMember(string name)
		{
			// Passing MemberType only matches a property whose return type is MemberT.
			propertyInfo = HostType.GetProperty(name, MemberType);

			if (propertyInfo == null)
			{
				fieldInfo = HostType.GetField(name);

				if (fieldInfo == null || fieldInfo.FieldType != MemberType)
				{
					throw new InvalidOperationException();
				}

				isProperty = false;
			}
			else
			{
				isProperty = true;
			}
		}

		//	Access

		public MemberT Get(HostT host)
		{
			if (isProperty)
			{
				if (!propertyInfo.CanRead) throw new InvalidOperationException();

				return (MemberT)propertyInfo.GetValue(host, null);
			}

			return (MemberT)fieldInfo.GetValue(host);
		}

		public void Set(HostT host, MemberT member)
		{
			if (isProperty)
			{
				if (!propertyInfo.CanWrite) throw new InvalidOperationException();

				propertyInfo.SetValue(host, member, null);
			}
			else
			{
				fieldInfo.SetValue(host, member);
			}
		}
	}

}
