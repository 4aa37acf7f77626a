/*
 * Builds a fixed-border dialog whose root control sits above a row of OK, optional Cancel and
 * optional Apply buttons. It also offers static helpers that bind controls to object properties.
 * Opening and closing a dialog pushes and pops it on a shared stack that ActiveParent reads. The
 * same steps restore and save the window position under a per-user registry key built from AppName
 * and PositionName. OK and Apply both raise the Apply event, while Cancel raises nothing. The
 * Transfer methods copy values across data bindings in either direction, and the Connect methods
 * create those bindings for text and combo boxes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

using Microsoft.Win32;


namespace IXMETRA
{
	/// <summary>
	/// The standard OK, Cancel, Apply Dialog with layout
	/// Does not do any updating of controls 
	/// </summary>
	public partial class Dialog : Form
	{
		//===================
		// Provisions for Apply
		//===================

		public event EventHandler Apply;
		/// <summary>
		/// OK and the Apply button both route here, so subscribers can be called more than once
		/// while one dialog is open.
		/// </summary>
		public virtual void OnApply()
		{
			if(Apply!=null)
			{
				Apply(this,EventArgs.Empty);
			}
		}

		/// <summary>
		/// Only an OK exit applies changes; a cancel exit does nothing here.
		/// </summary>
		public virtual void OnExit(bool isOK)
		{
			if(isOK)
			{
				OnApply();
			}
		}

		//===================
		// Root and Layout accessors
		//===================

		bool hasApply;

		string positionName;

		FlowLayoutPanel flowDown;

		Layout layout;

		Control control;

		public Layout Layout
		{
			get
			{
				return layout;
			}

			// The old layout is removed and the new one is put at index 0 of the top-down panel,
			// so it stays above the button row. Suspend and Resume keep this to one relayout. Root
			// is not updated and still returns the control given at construction.
			set
			{
				flowDown.SuspendLayout();
				flowDown.Controls.Remove(layout);
				layout=value;
				flowDown.Controls.Add(layout);
				flowDown.Controls.SetChildIndex(layout,0);
				flowDown.ResumeLayout();
			}
		}


		public Control Root
		{
			get
			{
				return control;
			}
		}

		public string PositionName
		{
			get
			{
				return positionName;
			}

			// Setting a name restores any position stored under it at once; an empty name turns
			// tracking off.
			set
			{
				positionName=value;
				TrackPosition(AppName,positionName,this);
			}
		}

		//===================
		// respond to buttons 
		//===================

		public void OnOK(object sender,EventArgs e)
		{
			OnExit(true);
		}

		public void OnCancel(object sender,EventArgs e)
		{
			OnExit(false);
		}

		public void OnApply(object sender,EventArgs e)
		{
			OnApply();
		}

		//===================
		// support parents between dialogs
		//===================

		public static Form MainWindow=null;

		static List<Form>ActiveDialogs=new List<Form>();
		
		/// <summary>
		/// Returns the most recently added dialog still on the stack, or MainWindow when the stack
		/// is empty.
		/// </summary>
		public static Form ActiveParent
		{
			get
			{
				int last=ActiveDialogs.Count;
				if(last>0)
				{
					return ActiveDialogs[last-1];
				}

				return MainWindow;
			}
		}

		/// <summary>
		/// This handler is hooked to both Shown and VisibleChanged, so it can run several times.
		/// Hidden or disabled states are ignored, and AddActiveDialog skips duplicates.
		/// </summary>
		public void OnOpening(object sender,EventArgs args)
		{
			if(!Enabled||!Visible)return;
			AddActiveDialog(this);
			TrackPosition(AppName,positionName,this);
		}

		/// <summary>
		/// Saves the final position before the dialog leaves the stack.
		/// </summary>
		public void OnClosed(object sender,EventArgs args)
		{
			EndTrackPosition(AppName,positionName,this);
			RemoveActiveDialog(this);			
		}

		public static void AddActiveDialog(Form dialog)
		{
			if(!ActiveDialogs.Contains(dialog))
			{
				ActiveDialogs.Add(dialog);
			}
		}

		public static void RemoveActiveDialog(Form dialog)
		{
			ActiveDialogs.Remove(dialog);
		}

		//===================
		// Remember last position of each window
		//===================

		public static string AppName="AllApps";
		
		//================================
		// Helpers to track windows positions
		//================================


		public static void TrackPosition(string appName,string positionName,Form form)
		{
			TrackPosition(appName,positionName,form,null);
		}

		///<summary>
		///Try to ensure one note per registry open/close. Therefore, we add a second optional
		///form, from which this one's position is expressed
		///</summary>
		public static void TrackPosition(string appName,string positionName,Form form,Form withRespectTo)
		{

			// Without both names there is no key path or value name, so nothing is restored.
			if(String.IsNullOrEmpty(positionName)||String.IsNullOrEmpty(appName))
			{
				return;
			}

			RegistryKey key=null;

			try
			{
				string home="Software\\Bluefield Labs\\"+appName+"\\Dialogs";

				// The key is opened read-only. A missing key means nothing is stored yet, so the
				// current position is written instead and no tracker is attached.
				key=Registry.CurrentUser.OpenSubKey(home);

				if(key==null)
				{
					EndTrackPosition(appName,positionName,form,withRespectTo);
					return;
				}

				// Saves the position again when the window handle is destroyed, in addition to the
				// save done in OnClosed.
				FormTracker ft=new FormTracker(appName,positionName,form,withRespectTo);
				form.HandleDestroyed+= ft.EndTrack;

				Point location=form.Location;

				// When withRespectTo is given, stored positions are offsets from it. A form at
				// (300,200) with the reference form at (100,50) is stored as "200, 150".
				if(withRespectTo!=null)
				{
					location.X-=withRespectTo.Location.X;
					location.Y-=withRespectTo.Location.Y;
				}

				string standard=location.X.ToString()+", "+location.Y.ToString();
				// The current position is the default, so a missing value compares equal and the
				// form stays where it is.
				string actual=key.GetValue(positionName,standard) as string;
				if(actual==standard)return;
				// Parses "X, Y" by splitting at the first comma; int.TryParse accepts the space
				// after it. Malformed text leaves the form unmoved.
				int comma=actual.IndexOf(',');
				if(comma<0)return;
				int xstr,ystr;
				if(!int.TryParse(actual.Substring(0,comma),out xstr))return;
				if(!int.TryParse(actual.Substring(comma+1),out ystr))return;

				if(withRespectTo!=null)
				{
					xstr+=withRespectTo.Location.X;
					ystr+=withRespectTo.Location.Y;
				}

				// Manual start position is needed, otherwise StartPosition would override the
				// Location set before showing.
				form.StartPosition=FormStartPosition.Manual;
				form.Location=new Point(xstr,ystr);
			}
			catch (Exception excep) 
			{
			}
			finally
			{
				// The key is closed on every path, including the early returns and swallowed
				// exceptions.
				if(key!=null)key.Close();
			}

		}

		public static void SaveTrackPosition(string appName,string positionName,Form form)
		{
			EndTrackPosition(appName,positionName,form,null);
		}
		///<summary>
		///Try to ensure one note per registry open/close. Therefore, we add a second optional
		///form, from which this one's position is expressed
		///</summary>
		public static void SaveTrackPosition(string appName,string positionName,Form form,Form withRespectTo)
		{
			EndTrackPosition(appName,positionName,form,withRespectTo);
		}


		public static void EndTrackPosition(string appName,string positionName,Form form)
		{
			EndTrackPosition(appName,positionName,form,null);
		}

		///<summary>
		///Try to ensure one note per registry open/close. Therefore, we add a second optional
		///form, from which this one's position is expressed
		///</summary>
		public static void EndTrackPosition(string appName,string positionName,Form form,Form withRespectTo)
		{

			if(String.IsNullOrEmpty(positionName)||String.IsNullOrEmpty(appName))
			{
				return;
			}

			RegistryKey key=null;

			try
			{
				string home="Software\\Bluefield Labs\\"+appName+"\\Dialogs";

				// CreateSubKey opens the key for writing and creates it when missing, unlike the
				// read-only open in TrackPosition.
				key=Registry.CurrentUser.CreateSubKey(home);

				if(key==null)
				{
					return;
				}

				Point location=form.Location;

				if(withRespectTo!=null)
				{
					location.X-=withRespectTo.Location.X;
					location.Y-=withRespectTo.Location.Y;
				}

				// Written in the same "X, Y" form that TrackPosition parses.
				string res=location.X.ToString()+", "+location.Y.ToString();
				key.SetValue(positionName,res);
			}
			catch (Exception excep) 
			{
			}
			finally
			{
				if(key!=null)key.Close();
			}

		}


		/// <summary>
		/// Constructors without a root create a fresh Layout as the root. The others use the
		/// supplied control, and Layout stays null.
		/// </summary>
		public Dialog(string title,bool hasApply)
		{
			InitDialog(title,hasApply,true);
		}

		public Dialog(string title,bool hasApply,bool hasCancel)
		{
			InitDialog(title,hasApply,hasCancel);
		}

		public Dialog(Control root,string title,bool hasApply)
		{
			InitDialog(title,hasApply,true,root);
		}

		public Dialog(Control root,string title,bool hasApply,bool hasCancel)
		{
			InitDialog(title,hasApply,hasCancel,root);
		}

		public static Dialog ControlDialog(Control root,string title,bool hasApply)
		{
			return new Dialog(root,title,hasApply,true);
		}

		public static Dialog ControlDialog(Control root,string title,bool hasApply,bool hasCancel)
		{
			return new Dialog(root,title,hasApply,hasCancel);
		}
		
		/// <summary>
		/// Leaves the form empty; a derived class must call InitDialog itself to build the root and
		/// the buttons.
		/// </summary>
		protected Dialog()
		{
		}

		//===================
		// Buttons for OK etc
		//===================

		Button ok;

		public Button OK
		{
			get
			{
				return ok;
			}
		}

		Button cancel;

		public Button Cancel
		{
			get
			{
				return cancel;
			}
		}


		protected void InitDialog(string title,bool hasApply,bool hasCancel)
		{
			layout=new Layout();
			InitDialog(title,hasApply,hasCancel,layout);
		}

		///<summary>
		///Essentially uglier of all informs outside mainform, the dialog does belong to the appapplication
		///and should be there on top
		///</summary>
		public static void CheckTopMost(Form dialog)
		{
			// The dialog is made topmost only when every open form already is, so it cannot end up
			// behind them. With no open forms, nothing changes.
			if(Application.OpenForms.Count>0)
			{
				bool allTopMost=true;
				foreach(Form f in Application.OpenForms)
				{
					if(!f.TopMost)
					{
						allTopMost=false;
					}
				}

				if(allTopMost)
				{
					dialog.TopMost=true;
				}
			}
		}

		///<summary>
		///Generic factory which alows root panel to be made
		///The root can usually be constructed with the aid of the layout widget
		///</summary>
		protected void InitDialog(string title,bool hasApply,bool hasCancel,Control ctrl)
		{
			// One handler serves both Shown and VisibleChanged, so re-showing a hidden dialog
			// registers it again.
			EventHandler sa=new EventHandler(OnOpening);
			Shown+=sa;
			VisibleChanged+=sa;
			Closed+=new EventHandler(OnClosed);


			CheckTopMost(this);


			Text=title;
			FormBorderStyle=FormBorderStyle.FixedDialog;
			ControlBox=true;
			MinimizeBox=false;
			MaximizeBox=false;
			ShowInTaskbar=false;

			// GrowAndShrink lets the form size itself to the flow panel.
			AutoSize=true;
			AutoSizeMode=AutoSizeMode.GrowAndShrink;


			flowDown=new FlowLayoutPanel();
			flowDown.Dock=DockStyle.Fill;
			flowDown.AutoSize=true;
			flowDown.AutoSizeMode=AutoSizeMode.GrowAndShrink;
			flowDown.FlowDirection=FlowDirection.TopDown;
			// The root is the first child of the top-down panel and the button row is added after
			// it, so the buttons sit below.
			control=ctrl;

			flowDown.Controls.Add(ctrl);


			FlowLayoutPanel panel=new FlowLayoutPanel();
			panel.Dock=DockStyle.Fill;
			panel.AutoSize=true;
			panel.Anchor=AnchorStyles.None;
			panel.FlowDirection=FlowDirection.LeftToRight;

			ok=new Button();
			ok.Parent=this;
			ok.Text="OK";
			// With a DialogResult set, a click closes a modal dialog after the Click handler runs,
			// so OnOK applies before closing. AcceptButton maps Enter to this button.
			ok.DialogResult=DialogResult.OK;
			ok.Click+=new EventHandler(OnOK);
			AcceptButton=ok;
			panel.Controls.Add(ok);

			if(hasCancel)
			{
				Button cb=new Button();
				cb.Parent=this;
				cb.Text="Cancel";
				cb.DialogResult=DialogResult.Cancel;
				cb.Click+=new EventHandler(OnCancel);
				// Escape triggers this button. When hasCancel is false, the Cancel property stays
				// null.
				CancelButton=cb;
				cancel=cb;
				panel.Controls.Add(cb);
			}

			if(hasApply)
			{
				Button apb=new Button();
				apb.Parent=this;
				apb.Text="Apply";
				// This button has no DialogResult, so Apply keeps the dialog open.
				apb.Click+=new EventHandler(OnApply);
				panel.Controls.Add(apb);
			}

			flowDown.Controls.Add(panel);

			this.Controls.Add(flowDown);
		}

		//================
		// Transfer From Controls
		//================

		#region

		public static void TransferAllFromControls(Control form)
		{
			TransferAll(form,false);
		}

		public static void TransferAllToControls(Control form)
		{
			TransferAll(form,true);
		}


		/// <summary>
		/// Walks the direct children and descends only into GroupBox containers. Bindings inside
		/// other containers, such as panels, are not reached.
		/// </summary>
		public static void TransferAll(Control form,bool toControl)
		{
			int items=form.Controls.Count;
			for(int iitem=0;iitem<items;iitem++)
			{
				Control child=form.Controls[iitem];
				TransferControl(child,toControl);
				GroupBox box=child as GroupBox;
				if(null!=box)
				{
					TransferAll(box,toControl);
				}
			}
		}

		#endregion

		//================
		// Transfer From Control
		//================

		#region

		public static void TransferFromControl(Control control)
		{
			TransferControl(control,false);
		}

		public static void TransferToControl(Control control)
		{
			TransferControl(control,true);
		}


		public static void TransferControl(Control control,bool toControl)
		{
			// Each binding is handled on its own and its exceptions are swallowed, so one failing
			// conversion does not stop the rest.
			ControlBindingsCollection available=control.DataBindings;

			if(null==available)
			{
				return;
			}

			foreach (Binding item in available)
			{
				try
				{
					// ReadValue pulls from the data source into the control; WriteValue pushes the
					// control's value back to the source.
					if(toControl)
					{
						item.ReadValue();
					}
					else
					{
						item.WriteValue();
					}
				}
				catch (Exception )
				{
				}
			}
		}


		#endregion

		//
		// responders to Data change windows
		//
		// 

		#region


		public static void TextConnect(TextBox box,object host,string propertyName)
		{
			TextConnect(box,host,propertyName,(string)null);
		}

		public static void TextConnect(TextBox box,object host,string propertyName,string format)
		{
			box.DataBindings.Add(new EditableBinding("Text",host,propertyName,format));
		}

		#endregion

		#region


		public static void EnumConnect(ComboBox box,object host,string propertyName)
		{
			EnumConnect(box,host,propertyName,null);
		}

		///The onChange indicates secondary response - it is called AFTER the underlying data
		///model is updated (so you can update displays
		///
		public static void EnumConnect(ComboBox box,object host,string propertyName,EventHandler onChange)
		{

			// A drop-down list limits the box to the listed choices, and leaving it unsorted keeps
			// their order.
			box.Sorted=false;
			box.DropDownStyle=ComboBoxStyle.DropDownList;

			Layout.EnumChanger el=new Layout.EnumChanger(host,propertyName,null,onChange);

			box.Items.Clear();
			foreach(Selection.Value v in el.TheSelection.Choices)
			{
				box.Items.Add(v);
			}


			// Without a valid current choice, the box starts with no selection.
			if(el.TheSelection.IsValid)
			{
				box.SelectedItem=el.TheSelection.Choice;
			}

			// OnPropertyChanged pushes each new selection to the changer's Choice at once rather
			// than on validation.
			box.DataBindings.Add(new Binding("SelectedItem",el,"Choice",false,DataSourceUpdateMode.OnPropertyChanged));
			box.SelectedIndexChanged+=el.OnSelectionChange;

		}

		#endregion

		#region


		public static EventHandler ListConnect<T>(ComboBox box,IArray<T> list,object host,string propertyName)
		{
			return ListConnect<T>(box,list,host,propertyName,null);
		}

		public static EventHandler ListConnect<T>(ComboBox box,IArray<T> list,object host,string propertyName,EventHandler onChange)
		{
			BindingTarget target=new BindingTarget(host,propertyName);

			// Requires exactly type T, so a property of a derived or base type is rejected.
			if(target.TargetType!=typeof(T))
			{
				throw new Exception("source must of same type as the list");
			}

			box.Sorted=false;
			box.DropDownStyle=ComboBoxStyle.DropDownList;

			ListHolder<T> holder=new ListHolder<T>(box,list);

			// Selects the current value before binding. The binding then writes later selections
			// back to the host property at once.
			box.SelectedItem=target.Value;
			box.DataBindings.Add(new Binding("SelectedItem",host,propertyName,false,DataSourceUpdateMode.OnPropertyChanged));

			if(onChange!=null)
			{
				box.SelectedIndexChanged+=onChange;
			}

			// The caller invokes the returned handler after changing the list; the box is then
			// refilled and keeps its selection when that item is still present.
			return holder.OnRefresh;
		}


		#endregion
	}
}
