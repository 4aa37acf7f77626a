using System.Windows.Forms;

namespace IXMETRA.IO
{
	/// <summary>
	/// Stores a single real number.
	/// </summary>
	public class RealParam : Param
	{
		/// <summary>
		/// Initialize a zero real parameter.
		/// </summary>
		public RealParam()
		{
			real = 0;
		}

		/// <summary>
		/// Initialize with a value.
		/// </summary>
		public RealParam(double value)
		{
			real = value;
		}

		#region Overrides

		/// <summary>
		/// Returns the file I/O type definition object.
		/// </summary>
		public override Param.TypeDef GetTypeDef()
		{
			return RealType;
		}

		/// <summary>
		/// Copy the value from the specified parameter.
		/// </summary>
		public override void Copy(Param param)
		{
			// This is a hard cast: passing a parameter of another type throws
			// InvalidCastException.
			RealParam p = (RealParam)param;
			real = p.real;
		}

		/// <summary>
		/// Returns the printable representation of this parameter.
		/// </summary>
		public override string Print()
		{
			// Uses the current culture, so the decimal separator may be a comma. ToString on a
			// double may also not round-trip every value.
			return real.ToString();
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Gets and sets the real value.
		/// </summary>
		public double Real { get { return real; } set { real = value; } }

		#endregion

		private double real;

		#region Static Members

		/// <summary>
		/// The static type definition object.
		/// </summary>
		public static TheType RealType = new TheType();

		/// <summary>
		/// Defines a file I/O type.
		/// </summary>
		public class TheType : Param.TypeDef
		{
			/// <summary>
			/// Initializes the type.
			/// </summary>
			public TheType() : base("Real", 103)
			{
			}

			/// <summary>
			/// Create a control that can edit the parameter.
			/// </summary>
			public override Control GetEditor(Param value)
			{
				// 1) Check type.
				RealParam p = value as RealParam;
				if (p == null)
					return null;
				// 2) Create the control.
				TextBox tb = new TextBox();
				// Text is bound by the property name "Real"; parsing and formatting follow the
				// current culture.
				tb.DataBindings.Add(new Binding("Text", p, "Real"));
				// 3) Done.
				return tb;
			}

			/// <summary>
			/// Create a new parameter of this type.
			/// </summary>
			public override Param Create()
			{
				return new RealParam();
			}
		}
		#endregion
	}
}
