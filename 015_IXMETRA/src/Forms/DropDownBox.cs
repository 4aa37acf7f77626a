/*
 * A non-sorted, select-only ComboBox that is data-bound to a Selection. Its items come from the
 * Selection's Choices, and the chosen item's Ident is written back to the Selection's Ident as
 * soon as the choice changes. BindTo(host, name) finds the Selection by member name through
 * BindingTarget.
 */
using System.Windows.Forms;



namespace IXMETRA.Forms
{
	public class DropDownBox : ComboBox
	{
		public DropDownBox()
		{
			// Sorting is off, so items keep the order of Choices.
			Sorted = false;

			DropDownStyle = ComboBoxStyle.DropDownList;
		}

		public bool BindTo(object host, string name)
		{
			//
			//	Check that the member is a Selection
			//

			BindingTarget target = new BindingTarget(host, name);

			if (target.IsValid == false) return false;

			// Only a member declared exactly as Selection is accepted. A subclass fails this
			// check.
			if (target.TargetType != typeof(Selection)) return false;

			Selection selection = (Selection)(target.Value);

			BindTo(selection);

			return true;
		}

		public void BindTo(Selection selection)
		{
			// The OnPropertyChanged mode writes Ident when SelectedValue changes, instead of
			// waiting for validation.
			Binding collBinding = new Binding(	"SelectedValue", selection, "Ident", 
												false, DataSourceUpdateMode.OnPropertyChanged);

			Binding listBinding = new Binding("DataSource", selection, "Choices");

			DataSource = selection.Choices;

			base.DisplayMember = "Name";
			base.ValueMember = "Ident";

			//
			//	Note the order - after the Add, immediate (?) copy from the Selection is performed
			//

			this.DataBindings.Add(listBinding);
			this.DataBindings.Add(collBinding);
		}

	}
}
