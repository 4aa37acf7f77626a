/*
 * Binds to one public property or field of an object, found by name through reflection, and reads
 * and writes it as an untyped Value. When the host exposes change notification named after the
 * member plus "Changed", either as an EventHandler event or as a readable and writable
 * EventHandler property, the binding subscribes to it. On each notification, the binding copies
 * its value into the joined target and raises TargetChanged. JoinTo links one way and copies the
 * target's current value into this member at once. DoubleJoinTo also links the target back to this
 * one. Setting Host or Name rebinds: it unhooks the old notification first and then repeats the
 * lookup.
 */
using System;
using System.Reflection;

namespace IXMETRA
{
	public class BindingTarget
	{
		//
		//	Event
		//

		public EventHandler TargetChanged;

		//
		//	Fields
		//

		private object host;
		/// <summary>
		/// Name of the bound member. It is also used to build the "Changed" member name.
		/// </summary>
		private string name;
		/// <summary>
		/// Runtime type of the host. The lookup uses this type, not a declared type.
		/// </summary>
		private Type   type;

		private bool isValid;
		private bool isProperty;

		private PropertyInfo propertyInfo;
		
		private FieldInfo	 fieldInfo;

		/// <summary>
		/// The same delegate instance is kept so it can later be removed from the host.
		/// </summary>
		private EventHandler handler;
		private bool hasEvent;
		
		private PropertyInfo eventInfo;
		private EventInfo    realEventInfo;
		
		/// <summary>
		/// Receives this member's value on each change notification.
		/// </summary>
		private BindingTarget target;

		//
		//	Constructor
		//

		public BindingTarget(object host, string name)
		{
			Apply(host, name);
		}

		//
		//	Properties
		//

		public object Host
		{
			get { return host; }
			set { Apply(value, name); }
		}

		public string Name
		{
			get { return name; }
			set { Apply(host, value); }
		}

		public Object Value
		{
			get
			{
				if (!isValid) return null;

				if (isProperty)
				{
					// A property without a getter reads as null, the same as an invalid binding.
					if (!propertyInfo.CanRead) return null;

					return propertyInfo.GetValue(host, null);
				}
				
				return fieldInfo.GetValue(host);
			}

			set
			{
				if (!isValid) return;

				if (isProperty)
				{
					// A property without a setter ignores writes and does not throw.
					if (!propertyInfo.CanWrite) return;

					propertyInfo.SetValue(host, value, null);
				}
				else
				{
					fieldInfo.SetValue(host, value);
				}
			}
		}
		
		public bool IsValid
		{
			get { return isValid; }
		}

		public Type HostType
		{
			get { return type; }
		}

		public Type TargetType
		{
			get
			{
				if (!isValid)
				{
					return null;
				}
				else if (isProperty)
				{
					return propertyInfo.PropertyType;
				}
				else
				{
					return fieldInfo.FieldType;
				}
			}
		}

		//
		//	Target
		//

		public void ClearTarget()
		{
			JoinTo(null);
		}

		public void JoinTo(BindingTarget _target)
		{
			// The old target's reverse link is cleared only if it points back at this binding, so
			// links between other bindings are left alone.
			if (target != null && Object.Equals(target.target, this)) target.target = null;

			target = _target;
		
			if (target != null)
			{
				// The target's current value is copied into this member straight away, so both
				// sides start out equal.
				Value = target.Value;
			}
		}

		public void DoubleJoinTo(BindingTarget _target)
		{
			if (target != null && Object.Equals(target.target, this)) target.target = null;

			target = _target;
			
			if (target == null) return;

			// Sets the reverse link, so changes on either side are copied to the other.
			target.target = this;
			
			Value = target.Value;
		}

		//
		//	Helpers
		//	

		private void Apply(object _host, string _name)
		{
			RemoveEvent();

			host = _host;
			name = _name;

			// The host must not be null, because GetType is called on it.
			type = host.GetType();

			isValid = false;

			//
			//	Check the host has a member of that name, and deal with it
			//	according to whether it's property or a variable
			//
			
			propertyInfo = type.GetProperty(name);

			if (propertyInfo == null)
			{
				fieldInfo = type.GetField(name);

				isProperty = false;

				isValid = fieldInfo != null;
			}
			else
			{
				isValid = true;
				isProperty = true;
			}
							
			if (!isValid) return;

			//
			//	Is there a 'real' event, it's of the right type and can we hook up to it?
			//
			
			realEventInfo = type.GetEvent(name + "Changed");

			if (realEventInfo != null)
			{
				Type t = realEventInfo.EventHandlerType;

				if (t == typeof(EventHandler))
				{
					// The handler is kept in the field so RemoveEvent can unhook it later.
					handler = new EventHandler(OnChange);
					
					realEventInfo.AddEventHandler(host, handler);
				
					hasEvent = true;

					return;
				}
			}

			//
			//	Is there an EventHandler property corresponding to the binding, and can we do anything with it?
			//
			
			eventInfo = type.GetProperty(name + "Changed");

			if (eventInfo != null)
			{
				Type t = eventInfo.PropertyType;

				if (t == typeof(EventHandler) && eventInfo.CanRead && eventInfo.CanWrite)
				{
					if (handler == null)
					{
						handler = new EventHandler(OnChange);
					}

					// The existing delegate is read and combined with this handler, so subscribers
					// already on the host property keep receiving calls.
					EventHandler h = (EventHandler)(eventInfo.GetValue(host, null));

					if (h != null)
					{
						eventInfo.SetValue(host, h + handler, null);
					}
					else
					{
						eventInfo.SetValue(host, handler, null);
					}

					hasEvent = true;
				}
			}
		}

		private void OnChange(object sender, EventArgs args)
		{
			if (target != null)
			{
				// Copies the value forward before listeners run, so TargetChanged handlers see the
				// joined target already updated.
				target.Value = Value;
			}

			EventHandler handler = TargetChanged;
			
			if (handler != null)
			{
				handler(sender, args);
			}
		}

		private void RemoveEvent()
		{
			if (!hasEvent) return;

			hasEvent = false;

			if (handler == null) return;

			// Uses the same path Apply used: a real event if one was hooked, otherwise the
			// EventHandler property.
			if (realEventInfo != null && realEventInfo.EventHandlerType == typeof(EventHandler))
			{
				realEventInfo.RemoveEventHandler(host, handler);
				return;
			}
			
			EventHandler h = (EventHandler)(eventInfo.GetValue(host, null));

			if (h != null)
			{
				// Removes only this binding's handler and keeps any other subscribers stored in
				// the property.
				eventInfo.SetValue(host, h - handler, null);
			}
		}
	}
}
