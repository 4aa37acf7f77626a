/*
 * Lays out radio buttons in a table grid and tracks one selected integer ident plus a flag for
 * whether anything is selected. AddRadio places each button at a row and column and records it in
 * maps. A click on a button feeds its Tag into the Ident setter, which rechecks every button and
 * raises IdentChanged. Clearing IsSet unchecks everything. Complete makes the existing column
 * styles auto-size once the grid is built.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
#endregion

namespace IXMETRA
{
  /// <summary>
  /// A specialisation of a group of radio buttons.
  /// </summary>
  public class RadioBox : GroupBox
  {// ---------------------------------------------
    // Support for event IdentChanged
    //----------------------------------------------
    public class Args : EventArgs
    {
      public bool IsSet;
      public int Ident;
      /// <summary>
      /// Copies ident and isSet when the event is raised, so handlers see the state after the
      /// change.
      /// </summary>
      public Args(RadioBox box)
      {
        Ident = box.Ident;
        IsSet = box.IsSet;
      }
    }
    
    public class Map
    {
      public int Ident;
      public int Row;
      public int Col;
      public RadioButton Button;
      public Map(int ident, int row, int col, RadioButton button)
      {
        Ident = ident;
        Row = row;
        Col = col;
        Button = button;
      }
    }
    
    /// <summary>
    /// Combined handler list, maintained by the custom add and remove accessors of IdentChanged.
    /// </summary>
    protected EventHandler  identChanged;	// User handler of switch changed event
    protected bool isSet;
    protected int ident;
    protected List<Map> maps;
    protected TableLayoutPanel table;
    
    public RadioBox()
    {
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      isSet = false;
      ident = 0;
      maps = new List<Map>();
      table = new TableLayoutPanel();
      table.Dock = DockStyle.Fill;
      table.AutoSize = true;
      this.Controls.Add(table);
    }

    public bool IsSet
    {
      get
      {
        return isSet;
      }
      set
      {
        // Any real change unchecks every button, including a change to true, which keeps the old
        // ident but shows no button as checked.
        if (isSet == value)
        {
          return;
        }
        isSet = value;
        int n = maps.Count;
        for (int i = 0; i < n; i++)
        {
          Map map = maps[i];
          map.Button.Checked = false;
        }
        OnIdentChanged();
      }
    }

    public int Ident
    {
      get
      {
        return ident;
      }
      set
      {
        // Skips only a repeat of the current selection: setting Ident to 3 twice raises one event,
        // but setting 3 again after IsSet was cleared raises another.
        if (isSet && ident == value)
        {
          return;
        }
        isSet = true;
        ident = value;
        int n = maps.Count;
        for (int i = 0; i < n; i++)
        {
          Map map = maps[i];
          map.Button.Checked = ident == map.Ident;
        }
        OnIdentChanged();
      }
    }
    
    public int NmrRow
    {
      set
      {
        table.RowCount = value;
      }
      get
      {
        return table.RowCount;
      }
    }
    
    public int NmrCol
    {
      get
      {
        return table.ColumnCount;
      }
      set
      {
        table.ColumnCount = value;
      }
    }
    
    public void AddRadio(int id, string text, int row, int col)
    {
      RadioButton rb = new RadioButton();
      rb.Text = text;
      rb.AutoSize = true;
      // A button added after a selection was made starts checked if its id matches it.
      rb.Checked = isSet && ident == id;
      // The id rides on the Tag so OnButtonClick can recover it with an int cast.
      rb.Tag = id;
      rb.Click += new EventHandler(OnButtonClick);
      maps.Add(new Map(id, row, col, rb));
      table.Controls.Add(rb, col, row);
    }
    
    public void Complete()
    {
      foreach (ColumnStyle cs in table.ColumnStyles)
      {
        cs.SizeType = SizeType.AutoSize;
      }
    }
    
    public virtual void OnIdentChanged()
    {
      // Reads the delegate into a local before the null check, so the call uses the same handler
      // list that was tested.
      EventHandler da = identChanged;
      if (da != null)
      {
        Args sw = new Args(this);
        da(this, sw);
      }
    }
    
    public event EventHandler IdentChanged
    {// Enable/disable
      add
      {
        identChanged = (EventHandler)Delegate.Combine(identChanged, value);
      }
      remove
      {
        identChanged = (EventHandler)Delegate.Remove(identChanged, value);
      }
    }

    protected void OnButtonClick(object sender, EventArgs args)
    {
      RadioButton rb = (RadioButton)sender;
      int id = (int)rb.Tag;
      // Goes through the Ident setter, so clicking the already-selected button raises no event.
      Ident = id;
    }
    
    /// <summary>
    /// Linear search of maps; returns the index of the first entry with this ident, or -1 when none
    /// has it.
    /// </summary>
    protected int Find(int ident)
    {
      int n = maps.Count;
      for (int i = 0; i < n; i++)
      {
        if (maps[i].Ident == ident)
        {
          return i;
        }
      }
      return -1;
    }
  }
}
