/*
 * Exposes a true/false flag as a two-entry Selection, with 0 for the false text and 1 for the true
 * text, so it can be shown as a two-choice list. The Selection's Ident is the stored truth, and
 * isTrue is a cached copy. When a set through IsTrue or IsFalse changes the cached value, both
 * change events are raised.
 */
using System;
using System.Xml.Serialization;

namespace IXMETRA
{
	public class BoolSelection
	{
		//
		//	Events
		//
		[XmlIgnore]
		public EventHandler IsTrueChanged;
		public EventHandler IsFalseChanged;

		//
		//	Fields
		//

		private bool isTrue;

		/// <summary>
		/// Holds the two choices. Its Ident is what IsTrue and IsFalse read.
		/// </summary>
		private Selection selection;


		//
		//	Constructors
		//

		public BoolSelection(string strTrue, string strFalse, bool _isTrue)
		{
			Selection.ValueSource source = new Selection.ValueSource();
		
			source.Add(0, strFalse);
			source.Add(1, strTrue);

			isTrue = _isTrue;

			selection = new Selection(source);
			
			selection.Ident = isTrue ? 1 : 0;
		}

		//
		//	Properties
		//
		
		public bool IsTrue
		{
			get { return selection.Ident == 1; }
			set { SetIsTrue(value); }
		}

		public bool IsFalse
		{
			get { return selection.Ident == 0; }
			set { SetIsTrue(!value); }
		}

		public Selection.Value[] Choices
		{
			get { return selection.Choices; }
			set { selection.Choices = value; }
		}
		
		//
		//	Protected
		//
		
		public virtual void OnIsTrueChanged()
		{
			EventHandler h = IsTrueChanged;
			
			if (h != null)
			{
				h(this, EventArgs.Empty);
			}
		}

		public virtual void OnIsFalseChanged()
		{
			EventHandler h = IsFalseChanged;
			
			if (h != null)
			{
				h(this, EventArgs.Empty);
			}
		}

		//
		//	Helpers
		//
		
		private void Assert()
		{
			bool was = isTrue;
			
			// Any nonzero Ident counts as true here, while the IsTrue getter accepts only 1.
			isTrue = (selection.Ident != 0);
			
			if (was != isTrue)
			{
				// Both events are raised together, because a change to one flag is always a change
				// to the other.
				OnIsTrueChanged();
				OnIsFalseChanged();
			}
		}

		private void SetIsTrue(bool isTrue)
		{
			selection.Ident = (isTrue ? 1 : 0);

			Assert();
		}
		
	}
}
