using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace IXMETRA
{
   /// <summary>
   /// One choice out of a list of (ident, name) values given by a source. A choice that is not in
   /// the list (for example a port that is not present) is kept as it was set.
   /// </summary>
   public class Selection : INotifyPropertyChanged
   {
      #region Nested

      /// <summary>Where the choices come from.</summary>
      public interface ISource
      {
         int NmrItem { get; }
         int GetIdent(int index);
         string GetName(int index);
      }

      /// <summary>A choice: ident and display name.</summary>
      public class Value
      {
         private readonly int ident;
         private readonly string name;

         public Value(int _ident, string _name)
         {
            ident = _ident;
            name = _name ?? string.Empty;
         }

         public int Ident { get { return ident; } }
         public string Name { get { return name; } }

         public override string ToString() { return name; }

         public override bool Equals(object obj)
         {
            Value other = obj as Value;
            return other != null && other.ident == ident && other.name == name;
         }

         public override int GetHashCode() { return ident ^ name.GetHashCode(); }
      }

      /// <summary>A source holding its own list of values.</summary>
      public class ValueSource : ISource
      {
         private readonly List<Value> values = new List<Value>();

         public ValueSource() { }

         /// <summary>
         /// The members of an enum whose names start with <paramref name="front"/> (all members
         /// when front is empty), named without the prefix and with camel case spaced out.
         /// </summary>
         public ValueSource(Type enumType, string front)
         {
            bool hasFront = !string.IsNullOrEmpty(front);
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
               string text = field.Name;
               if (hasFront)
               {
                  if (!text.StartsWith(front, StringComparison.Ordinal)) continue;
                  text = text.Substring(front.Length);
               }
               int ident = Convert.ToInt32(field.GetValue(null));
               Add(ident, Utility.RemoveCamelCase(text));
            }
         }

         public void Add(int ident, string name) { values.Add(new Value(ident, name)); }

         public int NmrItem { get { return values.Count; } }
         public int GetIdent(int index) { return values[index].Ident; }
         public string GetName(int index) { return values[index].Name; }
      }

      #endregion

      private ISource source;
      private Value[] choices;
      private Value choice;

      public event EventHandler ChoiceChanged;
      public event EventHandler ChoicesChanged;
      public event PropertyChangedEventHandler PropertyChanged;

      public Selection(ISource _source)
      {
         source = _source;
         choices = BuildChoices(source);
         choice = null;
      }

      /// <summary>A source over every member of an enum.</summary>
      public static ISource GetEnumSource(Type enumType)
      {
         return new ValueSource(enumType, null);
      }

      static Value[] BuildChoices(ISource source)
      {
         if (source == null) return new Value[0];
         int nmr = source.NmrItem;
         Value[] list = new Value[nmr];
         for (int i = 0; i < nmr; i++)
         {
            list[i] = new Value(source.GetIdent(i), source.GetName(i));
         }
         return list;
      }

      /// <summary>The values on offer. Setting replaces them; the current choice is kept.</summary>
      public Value[] Choices
      {
         get { return choices; }
         set
         {
            ValueSource vs = new ValueSource();
            if (value != null)
            {
               foreach (Value v in value) vs.Add(v.Ident, v.Name);
            }
            source = vs;
            choices = BuildChoices(source);
            OnChoicesChanged();
         }
      }

      /// <summary>The current choice; null when none is made.</summary>
      public Value Choice
      {
         get { return choice; }
         set { SetChoice(value, true); }
      }

      /// <summary>The ident of the choice, or -1 with none. Setting an unknown ident keeps it.</summary>
      public int Ident
      {
         get { return choice == null ? -1 : choice.Ident; }
         set
         {
            if (choice != null && choice.Ident == value) return;
            Value found = Array.Find(choices, v => v.Ident == value);
            SetChoice(found ?? new Value(value, value.ToString()), true);
         }
      }

      /// <summary>The name of the choice, or empty with none. Setting an unknown name keeps it.</summary>
      public string Name
      {
         get { return choice == null ? string.Empty : choice.Name; }
         set
         {
            if (choice != null && choice.Name == value) return;
            Value found = Array.Find(choices, v => v.Name == value);
            SetChoice(found ?? new Value(-1, value), true);
         }
      }

      /// <summary>Whether the choice is one of the values on offer.</summary>
      public bool IsValid
      {
         get { return choice != null && Array.IndexOf(choices, choice) >= 0; }
      }

      public void Reset()
      {
         SetChoice(null, true);
      }

      /// <summary>Chooses the first value on offer, or none when the list is empty.</summary>
      public void SetToFirst()
      {
         SetChoice(choices.Length > 0 ? choices[0] : null, true);
      }

      public Selection Clone()
      {
         Selection copy = new Selection(source);
         copy.choices = choices;
         copy.choice = choice;
         return copy;
      }

      public void Copy(Selection other)
      {
         Copy(other, true);
      }

      /// <summary>Takes the other selection's values and choice; events only when fireEvents.</summary>
      public void Copy(Selection other, bool fireEvents)
      {
         bool choicesDiffer = !ReferenceEquals(choices, other.choices);
         source = other.source;
         choices = other.choices;
         if (choicesDiffer && fireEvents) OnChoicesChanged();
         SetChoice(other.choice, fireEvents);
      }

      void SetChoice(Value value, bool fireEvents)
      {
         if (Equals(choice, value)) return;
         choice = value;
         if (!fireEvents) return;
         Utility.FireHandler(ChoiceChanged, this);
         OnPropertyChanged("Choice");
         OnPropertyChanged("Ident");
         OnPropertyChanged("Name");
      }

      void OnChoicesChanged()
      {
         Utility.FireHandler(ChoicesChanged, this);
         OnPropertyChanged("Choices");
      }

      void OnPropertyChanged(string property)
      {
         PropertyChangedEventHandler h = PropertyChanged;
         if (h != null) h(this, new PropertyChangedEventArgs(property));
      }
   }
}
