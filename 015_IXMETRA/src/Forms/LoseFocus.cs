/*
 * Moves keyboard focus away from a control once it has held focus longer than a set number of
 * milliseconds. LoseFocusControlImp does the work for a host control. It registers its OnTick
 * handler with UI.AddCycle only while the host is visible, and restarts its clock whenever the
 * host gets focus. On each tick it sends focus to FocusTo once the time has run out. The spinner,
 * button and check box subclasses each build one such helper over themselves and pass FocusFor and
 * FocusTo through to it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IXMETRA;
using static IXMETRA.Timer;

namespace IXMETRA.Forms
{
	public class LoseFocusControlImp
	{
		/// <summary>
		/// One clock is shared by every instance, and Time reads its AgeMS as the current
		/// millisecond count.
		/// </summary>
		static ClockTick Timer = new ClockTick();
		public LoseFocusControlImp(Control _host,Control focusTo,int focusFor)
		{
			host=_host;
			added=false;
			FocusTo=focusTo;
			FocusFor=focusFor;
			start=Time;
			// Called once by hand so that a host which is already visible starts ticking without
			// waiting for a VisibleChanged event.
			HandleVisibleChanged(this,EventArgs.Empty);
			host.GotFocus+=HandleGotFocus;
			host.VisibleChanged+=HandleVisibleChanged;
		}
		public int FocusFor;
		public Control FocusTo;
		Control host;
		int start;
		bool added;
		public static int Time { get { return Timer.AgeMS; } }
		void HandleVisibleChanged(object sender,EventArgs args)
		{
			// The added flag keeps OnTick registered at most once, however many times visibility
			// toggles.
			if (host.Visible) { if (!added) { UI.AddCycle(OnTick);added=true; } }
			else { if (added) { UI.Remove(OnTick);added=false; } }
		}
		void OnTick(object sender,EventArgs args)
		{
			if (!host.Focused) return;
			if (FocusTo==null) return;
			// Example: with FocusFor 500 and focus gained at Time 1000, a tick at 1400 does
			// nothing and a tick at 1501 calls FocusTo.Focus().
			int age=Time-start;
			if (age>FocusFor) FocusTo.Focus();
		}
		void HandleGotFocus(object sender,EventArgs args)
		{
			start=Time;
		}
	}

	public class LoseFocusSpinner : Spinner
	{
		public const int DefaultFocusFor=2000; // 2 seconds
		LoseFocusControlImp tci;
		public LoseFocusSpinner() { tci=new LoseFocusControlImp(this,null,DefaultFocusFor); }
		public LoseFocusSpinner(Control focusTo) { tci=new LoseFocusControlImp(this,focusTo,DefaultFocusFor); }
		public LoseFocusSpinner(Control focusTo,int focusFor) { tci=new LoseFocusControlImp(this,focusTo,focusFor); }
		public int FocusFor { get { return tci.FocusFor; } set { tci.FocusFor=value; } }
		public Control FocusTo { get { return tci.FocusTo; } set { tci.FocusTo=value; } }
	}

	public class LoseFocusButton : Button
	{
		public const int DefaultFocusFor=500; // half a second
		LoseFocusControlImp tci;
		public LoseFocusButton() { tci=new LoseFocusControlImp(this,null,DefaultFocusFor); }
		public LoseFocusButton(Control focusTo) { tci=new LoseFocusControlImp(this,focusTo,DefaultFocusFor); }
		public LoseFocusButton(Control focusTo,int focusFor) { tci=new LoseFocusControlImp(this,focusTo,focusFor); }
		public int FocusFor { get { return tci.FocusFor; } set { tci.FocusFor=value; } }
		public Control FocusTo { get { return tci.FocusTo; } set { tci.FocusTo=value; } }
	}

	public class CheckBoxWithEnter : CheckBox
	{
		public CheckBoxWithEnter()
		{
			KeyPress += HandleKeyPress;
		}
		void HandleKeyPress(object sender,KeyPressEventArgs e)
		{
			// Pressing Enter ('\r') runs the same OnClick handling as a mouse click.
			if (e.KeyChar=='\r') OnClick(EventArgs.Empty);
		}
	}

	public class LoseFocusCheckBox : CheckBoxWithEnter
	{
		public const int DefaultFocusFor=500; // half a second
		LoseFocusControlImp tci;
		public LoseFocusCheckBox() { tci=new LoseFocusControlImp(this,null,DefaultFocusFor); }
		public LoseFocusCheckBox(Control focusTo) { tci=new LoseFocusControlImp(this,focusTo,DefaultFocusFor); }
		public LoseFocusCheckBox(Control focusTo,int focusFor) { tci=new LoseFocusControlImp(this,focusTo,focusFor); }
		public int FocusFor { get { return tci.FocusFor; } set { tci.FocusFor=value; } }
		public Control FocusTo { get { return tci.FocusTo; } set { tci.FocusTo=value; } }
	}
}
