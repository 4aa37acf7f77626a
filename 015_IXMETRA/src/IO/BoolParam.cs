using System;
using System.Windows.Forms;

namespace IXMETRA.IO
{
	/// <summary>
	/// Stores a single boolean.
	/// </summary>
	public class BoolParam : Param
	{
		/// <summary>
		/// Initialize a false boolean parameter.
		/// </summary>
		public BoolParam()
		{
			boolean = false;
		}

		/// <summary>
		/// Initialize with a value.
		/// </summary>
		public BoolParam(bool value)
		{
			boolean = value;
		}

		#region Overrides

		/// <summary>
		/// Returns the file I/O type definition object.
		/// </summary>
		public override Param.TypeDef GetTypeDef()
		{
			return BoolType;
		}

		/// <summary>
		/// Copy the value from the specified parameter.
		/// </summary>
		public override void Copy(Param param)
		{
			// This is a hard cast: passing a parameter of another type throws
			// InvalidCastException.
			BoolParam p = (BoolParam)param;
			boolean = p.boolean;
		}

		/// <summary>
		/// Returns the printable representation of this parameter.
		/// </summary>
		public override string Print()
		{
			// Prints "True" or "False".
			return boolean.ToString();
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Gets and sets the boolean value.
		/// </summary>
		public bool Bool { get { return boolean; } set { boolean = value; } }

		#endregion

		private bool boolean;

		#region Static Members

		/// <summary>
		/// The static type definition object.
		/// </summary>
		public static TheType BoolType = new TheType();

		/// <summary>
		/// Defines a file I/O type.
		/// </summary>
		public class TheType : Param.TypeDef
		{
			/// <summary>
			/// Initializes the type.
			/// </summary>
			public TheType() : base("Boolean", 104)
			{
			}

			/// <summary>
			/// Create a control that can edit the parameter.
			/// </summary>
			public override Control GetEditor(Param value)
			{
				// 1) Check type.
				BoolParam p = value as BoolParam;
				if (p == null)
					return null;
				// 2) Create the control.
				CheckBox cb = new CheckBox();
				// A CheckBox is used rather than a text box, so the value is bound through Checked
				// and never parsed from text.
				cb.DataBindings.Add(new Binding("Checked", p, "Bool"));
				// 3) Done.
				return cb;
			}

			/// <summary>
			/// Create a new parameter of this type.
			/// </summary>
			public override Param Create()
			{
				return new BoolParam();
			}
		}
		#endregion
	}
}
