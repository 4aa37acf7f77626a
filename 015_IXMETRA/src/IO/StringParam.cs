using System;
using System.Windows.Forms;

namespace IXMETRA.IO
{
	/// <summary>
	/// Stores a single string.
	/// </summary>
	public class StringParam : Param
	{
		/// <summary>
		/// Initialize an empty string parameter.
		/// </summary>
		public StringParam()
		{
			str = String.Empty;
		}

		/// <summary>
		/// Initialize with a value.
		/// </summary>
		public StringParam(string value)
		{
			str = value;
		}

		#region Overrides

		/// <summary>
		/// Returns the file I/O type definition object.
		/// </summary>
		public override Param.TypeDef GetTypeDef()
		{
			return StringType;
		}

		/// <summary>
		/// Copy the value from the specified parameter.
		/// </summary>
		public override void Copy(Param param)
		{
			// This is a hard cast: passing a parameter of another type throws InvalidCastException
			// rather than being ignored.
			StringParam p = (StringParam)param;
			str = p.str;
		}

		/// <summary>
		/// Returns the printable representation of this parameter.
		/// </summary>
		public override string Print()
		{
			return str;
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Gets and sets the string value.
		/// </summary>
		public string TheString { get { return str; } set { str = value; } }

		#endregion

		private string str;

		#region Static Members

		/// <summary>
		/// The static type definition object.
		/// </summary>
		public static TheType StringType = new TheType();

		/// <summary>
		/// Defines a file I/O type.
		/// </summary>
		public class TheType : Param.TypeDef
		{
			/// <summary>
			/// Initializes the type.
			/// </summary>
			public TheType() : base("String", 101)
			{
			}

			/// <summary>
			/// Create a control that can edit the parameter.
			/// </summary>
			public override Control GetEditor(Param value)
			{
				// 1) Check type.
				StringParam p = value as StringParam;
				if (p == null)
					return null;
				// 2) Create the control.
				TextBox tb = new TextBox();
				// The binding is to the TheString property by name, so renaming that property
				// breaks the editor at run time.
				tb.DataBindings.Add(new Binding("Text", p, "TheString"));
				// 3) Done.
				return tb;
			}

			/// <summary>
			/// Create a new parameter of this type.
			/// </summary>
			public override Param Create()
			{
				return new StringParam();
			}
		}
		#endregion
	}
}
