using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IXMETRA
{
	/// <summary>
	/// Represents a table of controls, typically for presenting user options in a dialog box.
	/// Allows for a "title" pseudo-control, with the title followed by a pair of controls that are lined up.
	/// Also allows for connections between controls - for instance, disable the first one if the second one is chosen.
	/// </summary>
	public class Layout : TableLayoutPanel
	{
		//--- Creation/destruction ---
		public Layout()
		{
			this.Dock = DockStyle.Fill;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			nLine = 0;
		}
		//--- Controls ---

		// Show or hide a given line.
		public void ShowLine(int iLine, bool isShown)
		{
			// Matches on the cell row from GetRow, not on Tag, so labels and controls in a row
			// change together. A row index with no controls does nothing.
			int nControl = this.Controls.Count;
			for (int i = 0; i < nControl; i++)
			{
				Control c = this.Controls[i];
				int iRow = this.GetRow(c);
				if (iRow == iLine)
				{
					c.Visible = isShown;
				}
			}
		}

		// Enable or disable a given line.
		public void EnableLine(int iLine, bool isEnabled)
		{
			// Same row matching as ShowLine; the label is disabled with its control, so the whole
			// row reads as unavailable.
			int nControl = this.Controls.Count;
			for (int i = 0; i < nControl; i++)
			{
				Control c = this.Controls[i];
				int iRow = this.GetRow(c);
				if (iRow == iLine)
				{
					c.Enabled = isEnabled;
				}
			}
		}

		// Transfer in the controls which are data-bound. (Only necessary after changing a field we're bound to.)
		public void TransferInAll()
		{
			// Iterate through all the controls.
			int nControl = Controls.Count;
			// Pulls values from the bound objects into the controls. Needed after code changes a
			// bound property directly, since the controls don't see that change on their own.
			for (int i = 0; i < nControl; i++)
			{
				// Iterate through all data bindings of each control.
				Control c = Controls[i];
				ControlBindingsCollection cBindings = c.DataBindings;
				if (cBindings != null)
				{
					foreach (Binding b in cBindings)
					{
						try
						{
							// A failure on one binding is swallowed so the other controls still
							// refresh. The row found in the catch is not used.
							b.ReadValue();
						}
						catch (Exception)
						{
							int iRow = GetRow(c);
						}
					}
				}
			}
		}

		/// Transfer in a particular control.
		public void TransferInToControl(int iLine)
		{
			// Iterate through all controls.
			int nControl = Controls.Count;
			// Unlike TransferInAll, an exception from ReadValue here is not caught and goes to the
			// caller.
			for (int i = 0; i < nControl; i++)
			{
				// if this is the desired row, then go through all data bindings of contro. Otherwise, just ignore it.
				Control c = Controls[i];
				int iRow = GetRow(c);
				if (iRow == iLine)
				{
					ControlBindingsCollection cBindings = c.DataBindings;
					if (cBindings != null)
					{
						foreach (Binding b in cBindings)
						{
							// Reads every binding on each control in the row; a row with no
							// controls is a silent no-op.
							b.ReadValue();
						}
					}
				}
			}
		}
		//--- Adding user options ---

		/// Add a title.
		public int AddTitle(string text)
		{
			return AddTitle(text, true);
		}

        /// Add a title with a choice for bold or not bold.
        public int AddTitle(string text, bool isBold)
        {
            // Not bold uses the layout's own Font; bold creates a new Font derived from it.
            Font font = Font;
            if (isBold)
            {
                font = new Font(Font, FontStyle.Bold);
            }

            Label title = new Label();
            title.Text = text;
            title.Font = font;
            // With TitlesLeft false, AnchorStyles.None centres the title across both columns.
            title.Anchor = (TitlesLeft ? AnchorStyles.Left : AnchorStyles.None);
            title.AutoSize = true;

			// The line index returned is what rules use as sourceID and applyToID, so keep it if
			// the row may take part in a rule.
			int iLineCur = nLine;
            Controls.Add(title, 0, iLineCur);
            // A title takes both columns, so it fills a whole row with no label.
            SetColumnSpan(title, 2);
            nLine++;
			return iLineCur;
        }

		/// Add a pair of controls - a line name and the actual thing that is to be changed.
		public int AddLine(string text, Control control)
		{
            // A null text gives a full-width control with no label; an empty string still adds an
            // empty label cell.
            if (text == null)
            {
                return AddLine(control);
            }

			// Create the label.
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			// Right anchoring pushes the label up against its control in column 1.
			label.Anchor = AnchorStyles.Right;

			// Add the two controls.
			int iLineCur = nLine;
            // Tag holds the row index. ApplyRules casts Tag to int, so it must not be overwritten
            // on any control that raises OnControlChange.
            control.Tag = iLineCur;
			Controls.Add(label, 0, iLineCur);
			Controls.Add(control, 1, iLineCur);
			nLine++;
			return iLineCur;
		}

        /// Add a line with just one control, spanning both halves.
        public int AddLine(Control control)
        {
			int iLineCur = nLine;

            // Centres the single control across both columns, overriding any anchor the caller
            // set.
            control.Anchor = AnchorStyles.None;
            control.AutoSize = true;
            control.Tag = iLineCur;

            Controls.Add(control, 0, iLineCur);
            SetColumnSpan(control, 2);
            nLine++;
			return iLineCur;
        }

		/// Add a text line - a label and a box with text data. (Useful for both text and numerical data.
        public int AddTextLine(string text, object host, string propertyName)
		{
			return AddTextLine(text, host, propertyName, null, null);
		}

        /// Add a text line - a label and a box with text data. (Useful for both text and numerical data.
        public int AddTextLine(string text, object host, string propertyName, string format)
        {
            return AddTextLine(text, host, propertyName, format, null);
        }

        /// Add a spin line - a label and a box... specialized to numbers.
        public int AddSpinLine(string text, object host, string propertyName, SpinInfo info)
        {
        	return AddSpinLine(text, host, propertyName, info, null);
        }

		/// Add a combo box with all the choices for a given enum.
		/// Does NOT create an ordering of the selection (because it wants the selections to coincide with the enum).
		/// Look up a direct selection on its own to choose how they're displayed/ordered.
		public int AddEnumLine(string text, Enum theEnum, object host, string propertyName)
		{
			// The theEnum argument is ignored; the enum type is always found by reflection on the
			// host property.
			return AddEnumLine(text, host, propertyName, null, null);
		}

		/// Add an enum line - find the type of enum that is given to us by reflection.
		public int AddEnumLine(string text, object host, string propertyName)
		{
			return AddEnumLine(text, host, propertyName, null, null);
		}

		/// Add an variation on the standard enum line.
		public int AddEnumLine(string text, object host, string propertyName, string front)
		{
			return AddEnumLine(text, host, propertyName, front, null);
		}

		/// Add a selection line, where the host contains a direct selection.
		public int AddSelectionLine(string text, object host, string propertyName)
		{
			return AddSelectionLine(text, host, propertyName, null);
		}

		public int AddSelectionLine(string text, Selection selection)
		{
			return AddSelectionLine(text, selection, null);
		}

		/// Add a colour line to bind to a colour field - optional custom flags.
		public int AddColourLine(string text, object host, string propertyName, ColourInfo info)
		{
			return AddColourLine(text, host, propertyName, info, null);
		}

        /// Add a text line but with an onChange event also.
        public int AddTextLine(string text, object host, string propertyName, EventHandler onChange)
        {
            return AddTextLine(text, host, propertyName, null, onChange);
        }
        //
        /// Add a text line but with an onChange event also and a format.
        public int AddTextLine(string text, object host, string propertyName, string format, EventHandler onChange)
        {
            // Create the actual shape (which we'll want in a second).
            TextBox box = new TextBox();

            // Bind to the new control, and to the key field within.
            box.DataBindings.Add(new EditableBinding("Text", host, propertyName, format));
            // Passing this box to GetWidth means the first text box sets the cached width for all
            // later boxes.
            box.Width = GetWidth(box);

            // Set the event handler.
            box.TextChanged += OnControlChange;
            if (onChange != null)
            {
                box.TextChanged += onChange;
            }
            return AddLine(text, box);
        }

        //
        /// Add a spin line but with an onChange event also.
        public int AddSpinLine(string text, object host, string propertyName, SpinInfo info, EventHandler onChange)
        {
            // Create the actual shape (which we'll want in a second).
            NumericUpDown spin = new NumericUpDown();

            // Bind to the new control, and to the key field within.
            Binding binding = new Binding("Value", host, propertyName, true, DataSourceUpdateMode.OnPropertyChanged);
            // The binding writes to the host on every change, not only when focus leaves the
            // control.
            spin.DataBindings.Add(binding);

            // Set up our info so we can hold our own.
            spin.Maximum = (decimal)info.Max;
            // Maximum is set before Minimum so that, from the default 0..100 range, a new Min
            // above 100 can't be rejected as larger than Maximum.
            spin.Minimum = (decimal)info.Min;
            spin.Increment = (decimal)info.Increment;

            // DP comes from the increment in SpinInfo.Set, e.g. 0.05 gives 2 decimal places; 0
            // keeps the default of none.
            if (info.DP > 0)
            {
                spin.DecimalPlaces = info.DP;
            }
            spin.Width = GetWidth();

            // Set the event handler - should happen after the binding has done its job.
            spin.ValueChanged += new AfterBinding(binding, OnControlChange).Event;
            if (onChange != null)
            {
                spin.ValueChanged += new AfterBinding(binding, onChange).Event;
            }
            return AddLine(text, spin);
        }
		//
		/// Add an enum line - find the type of enum that is given to us by reflection - also allow an onChange event.
		public int AddEnumLine(string text, object host, string propertyName, EventHandler onChange)
		{
			return AddEnumLine(text, host, propertyName, null, onChange);
		}

		/// Add an variation on the standard enum line, with onChange event.
		public int AddEnumLine(string text, object host, string propertyName, string front, EventHandler onChange)
		{
			// We assume we're going to bind to an enum.
			EnumChanger ec = new EnumChanger(host, propertyName, front, onChange);

			// Now, link this changer into the standard add-selection method.
			return AddSelectionLine(text, ec.TheSelection, new EventHandler(ec.OnSelectionChange));
		}

		/// Add a selection line, where the host contains a direct selection.
		public int AddSelectionLine(string text, object host, string propertyName, EventHandler onChange)
		{
            // Find out what the custom selection is.
            BindingTarget target = new BindingTarget(host, propertyName);
			// Reads the property once; swapping the Selection object on the host later is not
			// picked up by the combo box.
			Selection selection = target.Value as Selection;
			if (selection == null)
			{
				// Thrown when the property is null or not a Selection.
				throw new ArgumentException(propertyName + " is not a Selection object.", "propertyName");
			}

            return AddSelectionLine(text, selection, onChange);
        }

		public int AddSelectionLine(string text, Selection selection, EventHandler onChange)
		{
            // Create a combo box for it, bound to a local spin value that's an int.
            SelectionComboBox box = new SelectionComboBox(true);
            // Unsorted, so item order stays as the Selection gives it and stays matched to its
            // idents.
            box.Sorted = false;
            // DropDownList stops free-text entry, so SelectedItem is always one of the choices or
            // null.
            box.DropDownStyle = ComboBoxStyle.DropDownList;
            box.Width = GetWidth();

			// Link it together.
			box.Selection = selection;

            // Set the right event handler.
            box.SelectedIndexChanged += OnControlChange;
            if (onChange != null)
            {
                box.SelectedIndexChanged += onChange;
            }

            // Go add the line, already.
            return AddLine(text, box);
		}

		/// Add a colour line to bind to a colour field - optional custom flags.
		public int AddColourLine(string text, object host, string propertyName, ColourInfo info, EventHandler onChange)
		{
            // Create the shape and bind it - will update instantly.
            ColourButton shape = new ColourButton();
            Binding binding = new Binding("Colour", host, propertyName, true, DataSourceUpdateMode.OnPropertyChanged);
            shape.DataBindings.Add(binding);

            // Check if we want to make it square, or just regular shaped.
            shape.Width = (info.IsSquare ? GetHeight() : GetWidth());
			shape.Height = GetHeight();

            // Set the params on the object.
            shape.ShowName = info.ShowName;
            // Padding false drops margins and padding so the button sits tight in its cell.
            if (!info.Padding)
            {
                shape.Margin = new Padding(0);
                shape.Padding = new Padding(0);
            }

            // Set the event handler.
            shape.ColourChanged += new AfterBinding(binding, OnControlChange).Event;
            if (onChange != null)
            {
                shape.ColourChanged += new AfterBinding(binding, onChange).Event;
            }
			return AddLine(text, shape);
		}

		/// Add a checkbox to the left or right of the text.
        public int AddBoolCheckLeft(string text, object host, string propertyName)
        {
            return AddBoolCheck(text, true, host, propertyName, null);
        }
        public int AddBoolCheckRight(string text, object host, string propertyName)
        {
            return AddBoolCheck(text, false, host, propertyName, null);
        }
        //
        /// Add a checkbox to the left or right of the text with an event.
        public int AddBoolCheckLeft(string text, object host, string propertyName, EventHandler onChange)
        {
            return AddBoolCheck(text, true, host, propertyName, onChange);
        }
        public int AddBoolCheckRight(string text, object host, string propertyName, EventHandler onChange)
        {
            return AddBoolCheck(text, false, host, propertyName, onChange);
        }
        //
        /// Add a checkbox with the text on the left or right.
		public int AddBoolCheck(string text, bool isTextLeft, object host, string propertyName)
		{
            return AddBoolCheck(text, isTextLeft, host, propertyName, null);
		}
        /// Add a checkbox with the text on the left or right, and an event.
        public int AddBoolCheck(string text, bool isTextLeft, object host, string propertyName, EventHandler onChange)
        {
            // Create the obligatory checkbox.
            CheckBox check = new CheckBox();
            // formattingEnabled is false here, so the property must be an actual bool.
            check.DataBindings.Add(new Binding("Checked", host, propertyName, false, DataSourceUpdateMode.OnPropertyChanged));
            check.AutoSize = true;

            // Add the event(s)
            check.CheckedChanged += OnControlChange;
            if (onChange != null)
            {
                check.CheckedChanged += onChange;
            }

            if (isTextLeft)
            {
                return AddLine(text, check);
            }
            else
            {
                // Create the empty string to go before.
                check.Text = text; // Something odd happens if we don't do this.
                return AddLine(string.Empty, check);
            }
        }

		/// Add a drop-down selection with two boolean options.
		public int AddBoolChoice(string text, string strTrue, string strFalse, object host, string propertyName)
		{
			BindingTarget hostTarget = new BindingTarget(host, propertyName);
			// The host property must be a bool; any other value throws an InvalidCastException
			// here.
			bool isTrue = (bool)hostTarget.Value;

			// Create the selection and combo box.
			BoolSelection boolSelection = new BoolSelection(strTrue, strFalse, isTrue);

			ComboBox combo = new ComboBox();
			combo.Sorted = false;
			combo.DropDownStyle = ComboBoxStyle.DropDownList;

			// Set up some bindings - current selection and whole range of selections.
			BindingTarget comboTarget = new BindingTarget(combo, "SelectedValue");

			// The combo's SelectedValue is bound to the BoolSelection, not to the host; the host
			// is updated through JoinTo below.
			Binding source2Target = new Binding("SelectedValue", boolSelection, "IsTrue", false, DataSourceUpdateMode.OnPropertyChanged);
			Binding source2Display = new Binding("DataSource", boolSelection, "Choices", false, DataSourceUpdateMode.OnPropertyChanged);

			// Set up, as we usually do, drop-down selection behaviour.
			combo.DisplayMember = "Name";
			combo.ValueMember = "IsTrue";
			// DataSource is bound before SelectedValue, so the items exist before a value is
			// chosen from them.
			combo.DataBindings.Add(source2Display);
			combo.DataBindings.Add(source2Target);

			// No Tag is set on this combo, so if SelectedItem is a Selection.Value or an Enum,
			// ApplyRules fails casting a null Tag to int.
			combo.SelectedIndexChanged += this.OnControlChange;

			// Ensure that host value will change as well.
			comboTarget.JoinTo(hostTarget);

			// Return the usual line with this.
			return AddLine(text, combo);
		}

		/// Add a set of radio check-boxes specific to two boolean options.
		public int AddBoolRadio(string text, string strTrue, string strFalse, object host, string propertyName)
		{
			// Adds no row and returns -1, which is never a valid line index.
			return -1;
		}

		/// Add a row with a single control in the middle.
		public int AddRow(Control one)
		{
			return AddLine(one);
		}

		/// Add a row with two controls - typically text followed by a box, for a lookup say.
		public int AddRow(Control one, Control two)
		{
			return AddRow(one, two, null);
		}

		/// Add a row with three controls - typically text followed by a box, lookup, box again.
		public int AddRow(Control one, Control two, Control three)
		{
			// The controls flow in a single cell that spans both columns, so nulls are simply
			// skipped.
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.Dock = DockStyle.Fill;
			panel.AutoSize = true;
			panel.Anchor = AnchorStyles.None;
			panel.FlowDirection = FlowDirection.LeftToRight;

			if (one != null)
			{
				panel.Controls.Add(one);
			}
			if (two != null)
			{
				panel.Controls.Add(two);
			}
			if (three != null)
			{
				panel.Controls.Add(three);
			}
			return AddLine(panel);
		}

		/// Complete the layout, sweep up any rough ends, get the columns to snug up and form a nice table.
		public void Complete()		// Get a sizeable layout by default.
		{
			this.Complete(true);
		}

		public void Complete(bool sizeable)
		{
            // Just add a row with no added stuff, if we need to be sizeable.
			if (sizeable)
			{
				// A blank, not bold title row at the bottom takes up extra height when the panel
				// is sized larger.
				AddTitle(" ", false);
			}

			// Get the two rows to fit around the text - this should be an automatic "gimme"!
			int nStyle = this.ColumnStyles.Count;
			for (int i = 0; i < nStyle; i++)
			{
				ColumnStyle cs = this.ColumnStyles[i];
				// Only column styles that already exist are changed; columns made implicitly by
				// Controls.Add have no style here.
				cs.SizeType = SizeType.AutoSize;
			}
		}
		//--- Adding interdependent buttons ---

		/// Empty the list of rules/dependancies.
		public void ClearRules()
		{
			// Sets the list to null, not empty; NmrRule gives 0 and AddRule makes a new list.
			rules = null;
		}

        /// Add a rule with a selection from a combo box.
        public void AddRule(RuleType rule, int sourceID, int selectionID, int applyToID)
        {
			// Create the rule out of what we're given.
            Rule toAdd = new Rule(rule, sourceID, selectionID, applyToID);
			AddRule(toAdd);
        }
        // Add a rule with a selection of true/false - handy for bool checkboxes and drop-downs.
        public void AddRule(RuleType rule, int sourceID, bool isTrue, int applyToID)
        {
			// Create the rule out of what we're given.
            Rule toAdd = new Rule(rule, sourceID, isTrue, applyToID);
			AddRule(toAdd);
        }

		// Add a fixed rule.
		public void AddRule(Rule toAdd)
		{
			if (rules == null)
			{
				rules = new List<Rule>();				
			}
			rules.Add(toAdd);
		}

		/// How many rules are there in this layout?
		public int NmrRule
        {
			get
          {
              if (rules != null)
              {
                  return rules.Count;
              }
              else
              {
                  return 0;
              }
          }
        }
		/// Get a particular rule.
        public Rule GetRule(int i)
        {
			// Throws if there are no rules, because the list is null until the first AddRule.
			return rules[i];
		}
		//--- Properties ---
		/// Given the first box as a template, vary the width of boxes accordingly. (Allows us to do thinner boxes for instance.)
		public double BoxWidthFactor
		{
			get
			{
				return boxWidthFactor;
			}
			set
			{
				boxWidthFactor = value;
				// Clears only the cached width; boxes already added keep their old width.
				BoxWidth = -1;						// This will be reworked when we go and use it again.
			}
		}
		//--- Internals ---

		/// Situation-based control changing.
		private void OnControlChange(object sender, EventArgs args)
		{
			// Apply our rules - normally we will simply hide or disable, as that was set up when the layout was being created.
			ApplyRules(sender, args);

			// Notify that, oh yes, something changed...
			EventHandler handler = this.ItemChanged;
			if (handler != null)
			{
				// Raised for every change, even when no rule matched.
				handler(sender, args);
			}
		}
		
		/// What are our modified rules, after a particular item is changed?
		private void ApplyRules(object sender, EventArgs args)
		{
			// Check the type of control, call the correct overload.
            CheckBox check = sender as CheckBox;
            // A check box gives SelectionID 1 for checked and 0 for unchecked, matching the bool
            // form of AddRule.
            if (check != null)
            {
				// Check boxes are in fact true/false switches - easy.
				ChangeInfo info = new ChangeInfo((int)check.Tag, check.Checked);
				this.CheckRules(info);
				return;
            }

			// We're now a choice and a drop-down - in principle, we should be able to handle them more directly...
            ComboBox combo = sender as ComboBox;
            if (combo != null)
            {
				// A selection can give us values - wrap the choice in a "value" if we can.
				Selection.Value choice = combo.SelectedItem as Selection.Value;
				if (choice != null)
				{
					ChangeInfo info = new ChangeInfo((int)combo.Tag, choice.Ident);
					this.CheckRules(info);
				}
				else
				{
					// If it's an enum, it should be able to yield an int indirectly.
					Enum e = combo.SelectedItem as Enum;
					if (e != null)
					{
						// Convert.ToInt32 gives the enum's underlying value, so rules use enum
						// values, not list positions.
						ChangeInfo info = new ChangeInfo((int)combo.Tag, Convert.ToInt32(e));
						this.CheckRules(info);
					}
				}
            }
		}

		/// Given a change, apply the rules pertaining to it.
		private void CheckRules(ChangeInfo change)
		{
			// We suspend layout while we make the changes, resuming it once at the end.
			bool isFirst = false;

			// OK, let's go thorough the rules and see if any of them are relevant.
			int nRule = this.NmrRule;
            for (int i = 0; i < nRule; i++)
            {
				// If so, we apply the demands.
				Rule rule = this.rules[i];
                if (rule.IsRelevant(change))
                {
					bool isPositive = rule.IsPositiveEffect(change);
					// Layout is suspended only when a rule matches, and resumed once at the end,
					// so a batch of changes relays out once.
					if (!isFirst)
					{
						isFirst = true;
						this.SuspendLayout();
					}

					switch (rule.TheRule)
					{
						case RuleType.Show:
							this.ShowLine(rule.ApplyToID, isPositive);
							break;

						case RuleType.Hide:
							this.ShowLine(rule.ApplyToID, !isPositive);
							break;

						case RuleType.Enable:
							this.EnableLine(rule.ApplyToID, isPositive);
							break;

						case RuleType.Disable:
							this.EnableLine(rule.ApplyToID, !isPositive);
							break;
					}
				}
			}
			if (isFirst)
			{
				this.ResumeLayout();
			}
		}

        // Fit a box into the layout and discover its dimensions - we'll make our rows of boxes slightly thinner to compensate.
        private int GetHeight()
        {
            // Have we got a cached value for the boxes (and the height)? Return it.
            if (BoxHeight > 0)
            {
                return BoxHeight;
            }

            // Create a temporary box.
            TextBox box = new TextBox();
            // A temporary box gives the default text-box size for this layout's font; both sizes
            // are cached after this.
            CalcBoxSizes(box);
            return this.BoxHeight;
        }

        // Fit a box into the layout and discover its dimensions - we'll make our rows of boxes slightly thinner to compensate.
        private int GetWidth()
        {
            // Have we got a cached value for the boxes (and the height)? Return it.
            if (BoxWidth > 0)
            {
                return BoxWidth;
            }

            // Create a temporary box.
            TextBox box = new TextBox();
            CalcBoxSizes(box);
            return this.BoxWidth;
        }

        // If we've been given a first box from a data-binding, make sure we use it.
        private int GetWidth(TextBox box)
        {
            // Have we got a cached value for the boxes (and the height)? Return it.
            if (BoxWidth > 0)
            {
                return BoxWidth;
            }

            // A box that's already bound is measured here and then removed again; AddLine adds it
            // back afterwards.
            CalcBoxSizes(box);
            return this.BoxWidth;
        }

        // Given a box, work out the default widths and height for text boxes.
        private void CalcBoxSizes(TextBox box)
        {
            // The box is added for a moment so it picks up the layout's font and size before it is
            // measured.
            Controls.Add(box);

            // Calc the block width if it's not got one (or had to be cleared).
            if (BoxWidth < 0)
            {
                int width = box.Width;
                // E.g. a factor of 0.5 on a 100-pixel box gives 50. The floor of 10 keeps a small
                // factor from making boxes too narrow to use.
                BoxWidth = Number.ClosestInt(BoxWidthFactor * width);
                if (BoxWidth < 10)
                {
                    BoxWidth = 10;
                }
            }

            // Calc the block height if it's not got one (or had to be cleared).
            if (BoxHeight < 0)
            {
                // Height is not scaled by BoxWidthFactor; the floor is 5 pixels.
                BoxHeight = box.Height;
                if (BoxHeight < 5)
                {
                    BoxHeight = 5;
                }
            }
            Controls.Remove(box);
        }
		//--- Data ---

		// Events triggered by changes in rows in the layout.
		public EventHandler ItemChanged;

		// Whether titles are anchored to the left rather than centred.
		public bool TitlesLeft = false;

		// Cached sizes of the boxes, -1 until worked out.
		public int BoxWidth = -1;
		public int BoxHeight = -1;

		// The number of lines added so far.
		private int nLine;

		// Relationships between controls.
		private List<Rule>	rules;

		// Factor applied to the width of boxes.
		private double boxWidthFactor = 1.0;

		// Channge details, if a control is modified.
		public class ChangeInfo
		{
			public int RowID;						// The row in question.
            public int SelectionID;         // The selection themselves.
			public bool IsTrue;				// The new data.

			public ChangeInfo(int rowID, bool isTrue)
			{
				this.RowID = rowID;				// Which row in the form has a change.
                if (isTrue)
                {
                    // A bool maps to 1 or 0 so it can be compared with Rule.SelectionID made from
                    // a bool.
                    this.SelectionID = 1;
                }
                else
                {
                    this.SelectionID = 0;
                }
				this.IsTrue = isTrue;				// And what's happening?
			}

			public ChangeInfo(int rowID, int selectionID)
			{
				this.RowID = rowID;				// Which row in the form has a change.
                this.SelectionID = selectionID;	// The selection itself.
				// Any non-zero selection counts as true, e.g. 2 gives IsTrue true.
				this.IsTrue = (selectionID != 0);	// And, because that's how binary digits work, true or false.
			}
		}

		// Changeable rules.
		public enum RuleType
		{
			Show, Hide, Enable, Disable
		}

		// What sort of inter-relationship do we have between different presentation elements?
		public class Rule
		{
			// "Internal" rules.
			public Rule(RuleType _rule, int _sourceID, int _selectionID, int _applyToID)
			{
				rule = _rule;
				sourceID = _sourceID;
				selectionID = _selectionID;
				isTrue = (_selectionID != 0);
				applyToID = _applyToID;
			}

			// Variant - direct boolean check instead (where the ints work out as true and false convenient).
			public Rule(RuleType _rule, int _sourceID, bool _isTrue, int _applyToID)
			{
				rule = _rule;
				sourceID = _sourceID;
				selectionID = _isTrue ? 1 : 0;
				isTrue = _isTrue;
				applyToID = _applyToID;
			}

			// How we determine a rule pertains to a particular entry and what it means.
			public bool IsRelevant(ChangeInfo change)
			{
				return (this.sourceID == change.RowID);
			}

			public bool IsPositiveEffect(ChangeInfo change)
			{
				// Compares by ident only; IsTrue is stored but never used to decide.
				return (this.selectionID == change.SelectionID);
			}

			// Ways to poke at this.
			public RuleType TheRule
			{
				get
				{
					return rule;
				}
			}
			public int SourceID
			{
				get
				{
					return sourceID;
				}
			}
			public int SelectionID
			{
				get
				{
					return selectionID;
				}
			}
			public bool IsTrue
			{
				get
				{
					return isTrue;
				}
			}
			public int ApplyToID
			{
				get
				{
					return applyToID;
				}
			}

			private RuleType rule;
			private int sourceID;			// Identify the control in question.
			private int selectionID;		// Identify the selection in question. (This might be a boolean choice.)
			private bool isTrue;
			private int applyToID;			// The line to apply the rule to.
		}

        //
        /// Helper class for dealing with enum binds.
        public class EnumChanger
        {
            // Create, given an object and a particular property on that object.
            public EnumChanger(object host, string propertyName, string front, EventHandler _onChange)
            {
                // Get the host in a handy manner.
                this.target = new BindingTarget(host, propertyName);
                // Listens for changes to the host property so the combo follows changes made in
                // code.
                this.target.TargetChanged += new EventHandler(OnEnumChange);
                Enum e = this.target.Value as Enum;
                if (e == null)
                {
                    throw new ArgumentException(propertyName + " is not a System.Enum object.", "propertyName");
                }

                // Set up the onChange and the enum.
                this.enumType = e.GetType();
                this.onChange = _onChange;

                // Create the source - according to whether we're a normal setup or whether we have a prefix.
                Selection.ISource source;
                if (string.IsNullOrEmpty(front))
                {
                    source = Selection.GetEnumSource(this.enumType);
                }
                else
                {
                    // With a prefix, a ValueSource is used instead of the default enum source.
                    source = new Selection.ValueSource(this.enumType, front); // We didn't want a completely normal source, so we string various choices together.
                }

				// Having gone and found the right source via whatever means we found - either reflection or explicitly provided.	
				this.selection = new Selection(source);

                // Choose the current value, identified by its int.
                int i = this.GetTargetInt();
                // The selection starts on the host's current value, compared as an int.
                this.selection.Ident = i;
            }

            // Set a new type of enum later on, if necessary.
            public void SetType(Type _enumType)
            {
                // Only changes how later choices are turned back into an enum; the Selection
                // already built is kept.
                this.enumType = _enumType;
            }

            // External change to the enum binding.
            public void OnEnumChange(object sender, EventArgs args)
            {
                this.AssertSelection();
            }

            // Bring the selection in line with the target.
            private void AssertSelection()
            {
                int i = this.GetTargetInt();        // The enum has been told to change itself, so we must update this.
                // Returning early here avoids a feedback loop, since setting Ident updates the
                // combo and fires its change events.
                if (i == this.selection.Ident)
                {
                    return;
                }

                // Update the selection - this should in curn update the ComboBox.
                this.selection.Ident = i;
            }
            
            // Internal change - user modifies the selection, which affects the enum.
            public void OnSelectionChange(object sender, EventArgs args)
            {
                // Check what the selection is, and apply it to the host.
                ComboBox combo = sender as ComboBox;
                if (combo == null)
                {
                    return;
                }

                // Check the value being offered - if it's not there, then hey ho.
                Selection.Value v = combo.SelectedItem as Selection.Value;
                if (v == null)
                {
                    return;
                }

                // Cast the int back into the valid enum - if it's changed, great! We do a change on the target object via it's enum type.
                int i = v.Ident;
                // No write and no onChange when the value hasn't changed, which also stops the
                // echo from AssertSelection.
                if (i == this.GetTargetInt())
                {
                    return;    // Wasn't what it would have been after all.
                }

                // We need to construct a Enum from types and bytes - not natural, but seems to work.
                Enum e = (Enum)Enum.ToObject(this.enumType, i);
                this.target.Value = e;

                // Pass on the message hopefully we've set it to the correct thing already.
                if (this.onChange != null)
                {
                    this.onChange(sender, args);
                }
            }

			// Make the selection available, if people need it later.
			public Selection TheSelection
			{
				get
				{
					return this.selection;
				}
			}

			// Get/set the current choice in the selection.
			public Selection.Value Choice
			{
				get
				{
					// Brings the selection into line with the host first, in case the host changed
					// without notice.
					AssertSelection();
					return this.selection.Choice;
				}
				set
				{
					this.selection.Choice = value;
				}
			}

			public int GetTargetInt()
			{
				Enum e = this.target.Value as Enum;
				IConvertible convertible = e;
				// Throws if the host property is null, because e is then null.
				return convertible.ToInt32(null);
			}

            BindingTarget target;            // Where the data is going/coming from.
            EventHandler onChange;           // And what to do when something changes.
            Type enumType;                  // The enum type we're talking about.
            Selection selection;            // The human-relevant choices the enum allows.
        }

        //
        /// Custom spin values.
        public class SpinInfo
        {
            // Constructor - preferable for small numbers.
            public SpinInfo()
            {
                this.Set(100, 0, 1);
            }

            // Constructor - preferable for large numbers, feel free to choose max and min the wrong way round.
            public SpinInfo(double max, double min)
            {
                this.Set(max, min, 1);
            }

            // Constructor - fully custom.
            public SpinInfo(double max, double min, double increment)
            {
                this.Set(max, min, increment);
            }

            // Set our parameters - set as required.
            public void Set(double max, double min, double increment)
            {
                // Check which way round we've been given the pair.
                if (max >= min)
                {
                    // The pair can be given either way round, e.g. (0, 100) ends up as Max 100 and
                    // Min 0.
                    this.Max = max;
                    this.Min = min;
                }
                else
                {
                    this.Max = min;
                    this.Min = max;
                }
                this.Increment = increment;

                // Work out the decimal places.
                int i = (int)Math.Floor(Math.Log10(increment));
                if (i < 0)
                {
                    this.DP = -i;
                }
                else
                {
                    this.DP = 0;
                }
            }

            // And our parameters.
            public double Max;
            public double Min;
            public double Increment;
            public int DP;
        }

        //
        /// Custom colour button options.
        public struct ColourInfo
        {
            // Constructor.
            public ColourInfo(bool _isSquare, bool _showName)
            {
                this.IsSquare = _isSquare;
                this.ShowName = _showName;
                // The struct's default value has Padding false, unlike this constructor; Set
                // leaves Padding unchanged.
                this.Padding = true;
            }

            // Setter.
            public void Set(bool _isSquare, bool _showName)
            {
                this.IsSquare = _isSquare;
                this.ShowName = _showName;
            }

            // Are we using square shapes or ones with our regular width?
            public bool IsSquare;

            // Do we show the name of the colour on the button after the colour?
            public bool ShowName;

            // Do we provide any padding, as normal, or do we pull the colour button right against the right-hand side?
            public bool Padding;
        }

        //
        /// Binding-related class for sequencing actions to follow after a binding has completed.
        public class AfterBinding
        {
            // Construct, given a binding that has to be done, followed by an ordinary event handler.
            public AfterBinding(Binding _binding, EventHandler _handler)
            {
                this.binding = _binding;
                this.handler = _handler;
            }

            // Static factory method, for when we're inside an event definition. Alternatively you can use the Event property directly, more succinct/readable.
            public static EventHandler CreateEvent(Binding binding, EventHandler handler)
            {
                AfterBinding after = new AfterBinding(binding, handler);
                return after.Event;
            }

            // Provide an EventHandler object to the world.
            public EventHandler Event
            {
                get
                {
                    return new EventHandler(this.Action);
                }
            }

            // Actually carry out the action.
            public void Action(object sender, EventArgs args)
            {
                // Do the binding if we are supposed to.
                if (this.binding != null)
                {
                    // Writes only while the binding is active, so a handler never writes through a
                    // binding that isn't attached.
                    if (this.binding.IsBinding)
                    {
                        this.binding.WriteValue();
                    }
                }

                // Follow the binding with users wishes.
                if (this.handler != null)
                {
                    // The sender passed on is this AfterBinding, not the control, so these
                    // handlers can't tell which control raised the change.
                    this.handler(this, args);
                }
            }

            // Keep track of the two operations we're tracking.
            private Binding binding;
            private EventHandler handler;
        }
    }
}
