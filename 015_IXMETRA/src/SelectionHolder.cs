/*
 * Fills WPF list box and combo box items with Selector entries, each pairing display text with a
 * value and showing the text through ToString. The ComboBox, ListBox and ItemCollection overloads
 * all end in SetSelectionsExcept. That method turns the public fields of an enum type into entries
 * and leaves out the listed values.
 */
using System;
using System.Reflection;
using System.Windows.Controls;

namespace IXMETRA
{
	public class Selector<T>
	{
		string text;
		T value;
		public Selector(string text,T value) { this.text=text; this.value=value; }
		public string Text { get { return text; } }
		public T Value { get { return value; } }
		public override string ToString() { return text; }
	}

	public static class SelectionHolder
	{
		public static void AddSelector<T>(ListBox  box,string text,T value) { AddSelector(box.Items,text,value); }
		public static void AddSelector<T>(ComboBox box,string text,T value) { AddSelector(box.Items,text,value); }
		public static void AddSelector<T>(ItemCollection collection,string text,T value) { collection.Add(new Selector<T>(text,value)); }

		public static void SetSelections(ComboBox box,Type type) { SetSelections(box.Items,type,null,null); }
		public static void SetSelectionsExcept(ComboBox box,Type type,params object[] except) { SetSelectionsExcept(box.Items,type,null,null,except); }
		public static void SetSelections(ComboBox box,Type type,string front,string format) { SetSelections(box.Items,type,front,format); }
		public static void SetSelectionsExcept(ComboBox box,Type type,string front,string format,params object[] except) { SetSelectionsExcept(box.Items,type,front,format,except); }

		public static void SetSelections(ListBox box,Type type) { SetSelections(box.Items,type,null,null); }
		public static void SetSelectionsExcept(ListBox box,Type type,params object[] except) { SetSelectionsExcept(box.Items,type,null,null,except); }
		public static void SetSelections(ListBox box,Type type,string front,string format) { SetSelections(box.Items,type,front,format); }
		public static void SetSelectionsExcept(ListBox box,Type type,string front,string format,params object[] except) { SetSelectionsExcept(box.Items,type,front,format,except); }

		public static void SetSelections(ItemCollection collection,Type type) { SetSelections(collection,type,null,null); }
		public static void SetSelectionsExcept(ItemCollection collection,Type type,params object[] except) { SetSelectionsExcept(collection,type,null,null,except); }
		public static void SetSelections(ItemCollection collection,Type type,string front,string format) { SetSelectionsExcept(collection,type,front,format); }
		public static void SetSelectionsExcept(ItemCollection collection,Type type,string front,string format,params object[] except)
		{
			collection.Clear();
			// The collection is cleared first, so a non-enum type leaves it empty.
			if (!type.IsEnum) return;
			bool hasFront=!string.IsNullOrEmpty(front);
			int frontLength=hasFront?front.Length:0;
			bool hasFormat=!string.IsNullOrEmpty(format);
			FieldInfo[] fields=type.GetFields(BindingFlags.Static|BindingFlags.Public);
			foreach (FieldInfo field in fields)
			{
				object value=field.GetValue(null);
				if (Exclude(value,except)) continue;
				string text=field.Name;
				// The prefix match is exact and case-sensitive: with front "Mode", a member
				// ModeFast becomes Fast before RemoveCamelCase.
				if (hasFront && text.Length>=frontLength && text.Substring(0,frontLength)==front) text=text.Substring(frontLength);
				string fixText=Utility.RemoveCamelCase(text);
				if (hasFormat)
				{
					// The format arguments are {0} the text from RemoveCamelCase, {1} the integer
					// value, {2} the name after prefix removal and {3} the enum value itself. For
					// ModeFast = 2, front "Mode" and format "{2} ({1})", this gives "Fast (2)".
					string formatted=string.Format(format,fixText,(int)value,text,value);
					AddSelector(collection,formatted,value);
				}
				else AddSelector(collection,fixText,value);
			}
		}

		/// <summary>
		/// Compares the boxed enum values with Equals, so excluded items must be values of the same
		/// enum; a plain integer does not match. An empty except list excludes nothing.
		/// </summary>
		static bool Exclude(object value,object[] excludeList)
		{
			foreach (object obj in excludeList) if (value.Equals(obj)) return true;
			return false;
		}
	}
}
