using System;
using System.Windows.Forms;

namespace IXMETRA.Forms
{
	/// <summary>
	/// Provides support for binding to arbitrary types using
	/// the TextConverter and ITextIO mechanisms.
	/// </summary>
	public class Spinner : NumericUpDown
	{
		/// <summary>
		/// Bind to a property of an object.
		/// </summary>
		public void BindTo(object host, string name)
		{
			// 1) Ensure valid.
			BindingTarget target = new BindingTarget(host, name);
			if (!target.IsValid)
				return;

			// 2) Add the binding.
			Binding binding = new Binding("Value", host, name, true, DataSourceUpdateMode.OnPropertyChanged);

			// 3) Add the TextConverter.
			TextConverter converter = TextConverter.FindConverter(target.TargetType);
			if (converter != null)
			{
				converter.AddTo(binding);
				textIO = converter.TextIO;
			}
			DataBindings.Add(binding);
		}

		/// <summary>
		/// Update the text to be drawn.
		/// </summary>
		protected override void UpdateEditText()
		{
			// 1) Short Circuit.
			if (textIO == null)
			{
				// With no TextIO, the raw decimal plus units is shown. This path ignores
				// DecimalPlaces and the thousands separator.
				if (string.IsNullOrEmpty(units))
				{
					// Default Case.
					base.UpdateEditText();
				}
				else
				{
					// Show just the units.
					string s = Value.ToString() + units;
					Text = s;
				}
				return;
			}

			// Convert to Object.
			object o = textIO.FromDecimal(Value);
			// Convert to Text Using Format String.
			string s2 = textIO.FormatObject(o);
			if (!String.IsNullOrEmpty(units))
				s2 += units;
			Text = s2;
		}

		/// <summary>
		/// Gets and sets the text converter.
		/// </summary>
		public ITextIO TextIO { get { return textIO; } set { textIO = value; } }

		/// <summary>
		/// Gets and sets the units.
		/// </summary>
		public string Units
		{
			get { return units;}
			set
			{
				units = value;
				// The text is redrawn immediately so that changing the units takes effect without
				// a value change.
				UpdateEditText();
			}
		}

		private ITextIO textIO;
		private string units;
	}
}
