/*
 * ComboBox kept in step with a Selection in one of two ways chosen at construction. Direct mode
 * copies Selection.Choices into Items and syncs through the ChoiceChanged and ChoicesChanged
 * events and OnSelectedValueChanged. Bound mode uses WinForms data binding on Ident and Choices
 * and shows Name. The static IsDirect sets the mode for the constructors without a flag, and each
 * instance reads it once.
 */
using System;
using System.Windows.Forms;

namespace IXMETRA
{
   public class SelectionComboBox : ComboBox
   {
      public static bool IsDirect = true;

      private Selection selection;
      private bool isDirect;

      public SelectionComboBox() :
        base()
      {
         isDirect = IsDirect;
      }

      public SelectionComboBox(bool _isDirect) :
        base()
      {
         isDirect = _isDirect;
      }

      public SelectionComboBox(Selection selector) :
        base()
      {
         isDirect = IsDirect;
         SetSelection(selector);
      }

      public SelectionComboBox(Selection selector, bool _isDirect) :
        base()
      {
         isDirect = _isDirect;
         SetSelection(selector);
      }

      public Selection Selection { get { return selection; } set { SetSelection(value); } }

      /// <summary>
      /// The old selection is detached before the new one is attached. In bound mode only the data
      /// source and bindings are cleared, because that mode subscribes to no events.
      /// </summary>
      void SetSelection(Selection value)
      {
         if (selection != null)
         {
            if (isDirect)
            {
               // The old selection is detached before items are cleared, so OnSelectedValueChanged
               // does not write back into it.
               Selection old = selection;
               selection = null;
               SelectedItem = null;
               Items.Clear();
               old.ChoiceChanged -= ChoiceChanged;
               old.ChoicesChanged -= ChoicesChanged;
            }
            else
            {
               DataSource = null;
               DataBindings.Clear();
            }
         }

         selection = value;

         if (selection != null)
         {
            if (isDirect)
            {
               // Items must be filled before SelectedItem is set, because a ComboBox can only
               // select an item in its list.
               ApplyChoices();
               SelectedItem = selection.Choice;
               selection.ChoiceChanged += ChoiceChanged;
               selection.ChoicesChanged += ChoicesChanged;
            }
            else
            {
               // OnPropertyChanged writes Ident back as soon as SelectedValue changes, not when
               // validation runs.
               Binding binding = new Binding("SelectedValue", selection, "Ident", false, DataSourceUpdateMode.OnPropertyChanged);
               Binding choicesBinding = new Binding("DataSource", selection, "Choices");

               DataSource = selection.Choices;
               DisplayMember = "Name";
               ValueMember = "Ident";

               DataBindings.Add(choicesBinding);
               DataBindings.Add(binding);
            }
         }
      }

      void ChoiceChanged(object sender, EventArgs args)
      {
         SelectedItem = selection.Choice;
      }

      void ChoicesChanged(object sender, EventArgs args)
      {
         // The choice is read before rebuilding because clearing Items can clear the selection,
         // and OnSelectedValueChanged then calls selection.Reset.
         object choice = selection.Choice;
         ApplyChoices();
         SelectedItem = choice;
      }

      void ApplyChoices()
      {
         Items.Clear();
         foreach (Selection.Value v in selection.Choices)
         {
            Items.Add(v);
         }
      }

      /// <summary>
      /// In direct mode, every change, whether picked by the user or set in code, is pushed back to
      /// the Selection, and no selected item means Reset. Exceptions from the base handlers or the
      /// Selection setters are discarded.
      /// </summary>
      protected override void OnSelectedValueChanged(EventArgs args)
      {
         try
         {
            if (isDirect && selection != null)
            {
               base.OnSelectedValueChanged(args);

               Selection.Value v = SelectedItem as Selection.Value;
               if (v == null)
               {
                  selection.Reset();
               }
               else
               {
                  selection.Choice = v;
               }
            }
            else
            {
               base.OnSelectedValueChanged(args);
            }
         }
         catch (Exception) { }
      }
   }

}
