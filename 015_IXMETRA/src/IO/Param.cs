using System.Windows.Forms;

namespace IXMETRA.IO
{
	/// <summary>
	/// Base class for any param.
	/// </summary>

	public abstract class Param
	{
		/// <summary>
		/// Defines a param's data.
		/// </summary>

		public abstract class TypeDef
		{
			private string name;
			private int ident;

			/// <summary>
			/// Gets an editor control for the parameter.
			/// </summary>
			
			public abstract Control GetEditor(Param value);

			/// <summary>
			/// Make a new param.
			/// </summary>
			
			public abstract Param Create();

			/// <summary>
			/// Creator.
			/// </summary>

			protected TypeDef(string _name, int _ident)
			{
				name = _name;
				ident = _ident;
			}

			/// <summary>
			/// The name is just for the programmer's convenience.
			/// </summary>
			
			public string Name
			{
				get
				{
					return name;
				}
			}
	
			/// <summary>
			/// Only value that's checked.
			/// </summary>
			
			public int Ident
			{
				get
				{
					return ident;
				}
			}
	
			/// <summary>
			/// Are they equal?
			/// </summary>
			
			public static bool operator == (TypeDef one, TypeDef two)
			{
				return IsTheSame(one, two);
			}

			/// <summary>
			/// Are they not equal?
			/// </summary>

			public static bool operator != (TypeDef one, TypeDef two)
			{
				return !IsTheSame(one, two);
			}

			/// <summary>
			/// Are they equal?
			/// </summary>

			public static bool IsTheSame(TypeDef one, TypeDef two)
			{
				// The casts to object make these reference tests, so they do not call this class's
				// == again. Two nulls count as equal. A null against a non-null never does.
				if ((object) one == (object) two)
				{
					return true;
				}

				if ((object) one == null)
				{
					return false;
				}

				if ((object) two == null)
				{
					return false;
				}

				// Only ident decides equality, so two defs with different names but the same ident
				// are equal.
				return (one.ident == two.ident);
			}

			/// <summary>
			/// Are they equal?
			/// </summary>

			public override bool Equals(object obj)
			{
				TypeDef be = obj as TypeDef;
				
				// Casting null to TypeDef sends this through IsTheSame, which handles null without
				// throwing.
				if (be == (TypeDef) null)
				{
					return false;
				}
				
				return IsTheSame(this, be);
			}

			/// <summary>
			/// Def hash.
			/// </summary>

			public override int GetHashCode()
			{
				// The hash is the ident alone, which keeps it in step with equality.
				return ident;
			}

			/// <summary>
			/// Print it.
			/// </summary>

			public override string ToString()
			{
				return string.Format("{0} ({1})", name, ident); 
			}
		}

		/// <summary>
		/// Clone depends on these agreeing: GetTypeDef().Create() must give an instance whose Copy
		/// accepts this param.
		/// </summary>
		public abstract TypeDef GetTypeDef();
		public abstract void Copy(Param param);
		public abstract string Print();

		/// <summary>
		/// Print.
		/// </summary>

		public override string ToString()
		{
			return GetTypeDef().Name + ": " + Print();
		}

		/// <summary>
		/// Clone this param.
		/// </summary>
		
		public Param Clone()
		{
			// Create makes a blank param of the same def, and then Copy fills it from this one.
			Param that = GetTypeDef().Create();
			that.Copy(this);
			return that;
		}
	}
}
