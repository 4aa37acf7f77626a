using System.Windows.Forms;

namespace IXMETRA.IO
{
	/// <summary>
	/// Stores a single integer.
	/// </summary>
	public class IntParam : Param
	{
		/// <summary>
		/// Initialize a zero integer parameter.
		/// </summary>
		public IntParam()
		{
			z = 0;
		}

		/// <summary>
		/// Initialize with a value.
		/// </summary>
		public IntParam(int value)
		{
			z = value;
		}

		#region Overrides

		/// <summary>
		/// Returns the file I/O type definition object.
		/// </summary>
		public override Param.TypeDef GetTypeDef()
		{
			return IntType;
		}

		/// <summary>
		/// Copy the value from the specified parameter.
		/// </summary>
		public override void Copy(Param param)
		{
			// This is a hard cast: passing a parameter of another type throws
			// InvalidCastException.
			IntParam p = (IntParam)param;
			z = p.z;
		}

		/// <summary>
		/// Returns the printable representation of this parameter.
		/// </summary>
		public override string Print()
		{
			// Uses the current culture's format.
			return z.ToString();
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Gets and sets the integer value.
		/// </summary>
		public int Integer { get { return z; } set { z = value; } }

		#endregion

		private int z;

		#region Static Members

		/// <summary>
		/// The static type definition object.
		/// </summary>
		public static TheType IntType = new TheType();

		/// <summary>
		/// Defines a file I/O type.
		/// </summary>
		public class TheType : Param.TypeDef
		{
			/// <summary>
			/// Initializes the type.
			/// </summary>
			public TheType() : base("Integer", 102)
			{
			}

			/// <summary>
			/// Create a control that can edit the parameter.
			/// </summary>
			public override Control GetEditor(Param value)
			{
				// 1) Check type.
				IntParam p = value as IntParam;
				if (p == null)
					return null;
				// 2) Create the control.
				TextBox tb = new TextBox();
				// Text is bound to the int property by name; the text the user types must parse as
				// an int, or the value is not pushed back.
				tb.DataBindings.Add(new Binding("Text", p, "Integer"));
				// 3) Done.
				return tb;
			}

			/// <summary>
			/// Create a new parameter of this type.
			/// </summary>
			public override Param Create()
			{
				return new IntParam();
			}
		}
		#endregion
	}
}
