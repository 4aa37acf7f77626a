/*
 * Wraps one short or one int tag value and tests it against a shared static Invalid marker. Reset
 * stores zero, which equals Invalid while Invalid keeps its default of zero. A new instance
 * therefore reads as not valid until Set or op_Assign stores another value.
 */
using System;
using System.Runtime.InteropServices;


namespace Lorlerix.Work
{
	namespace Septentrio
	{
// Mixin class.
public class ShortMixin
{
	public static Int16 Invalid;
	
	short type;
	
	public ShortMixin()
	{
		Reset();
	}
	
	public bool IsValid
	{
		[return: MarshalAs(UnmanagedType.U1)] get
		{
			return type != Invalid;
		}
	}
	
	public void Reset()
	{
		type = 0;
	}
	
	public ShortMixin op_Assign(Int16 t)
	{
		Set(t);
		return this;
	}
	
	public void Set(Int16 t)
	{
		type = t;
	}
}

// Mixin class.
public class IntMixin
{
	public static Int32 Invalid;
	
	Int32 type;
	
	public IntMixin()
	{
		Reset();
	}
	
	public bool IsValid
	{
		[return: MarshalAs(UnmanagedType.U1)] get
		{
			return type != Invalid;
		}
	}
	
	public void Reset()
	{
		type = 0;
	}
	
	public IntMixin op_Assign(Int32 t)
	{
		Set(t);
		return this;
	}
	
	public Int32 op_Implicit()
	{
		return type;
	}

	public void Set(Int32 t)
	{
		type = t;
	}
}
}}
