/*
 * A two-option radio group that maps a bool onto RadioBox's Ident. The true option has ident 1 and
 * the false option ident 0, and they are laid out side by side or stacked. The IsTrue setter
 * writes Ident, and OnIdentChanged reads it back into isTrue and raises IsTrueChanged with Args
 * carrying the new value.
 */
#region Using directives

using System;
#endregion

namespace IXMETRA
{
  /// <summary>
  /// A specialisation of a group of radio buttons, that are boolean oriented.
  /// </summary>
  public class RadioBoolBox : RadioBox
  {
    public class Args : RadioBox.Args
    {
      public bool IsTrue;
      public Args(RadioBoolBox box)
        : base(box)
      {
        IsTrue = box.IsTrue;
      }
    }
    
    public EventHandler IsTrueChanged;
    
    protected bool isTrue;
    
    public RadioBoolBox(string strTrue, string strFalse, bool isHoriz)
    {
      isTrue = false;
      this.Ident = isTrue ? 1 : 0;
      if (isHoriz)
      {
        NmrRow = 1;
        NmrCol = 2;
        AddRadio(1, strTrue, 0, 0);
        AddRadio(0, strFalse, 0, 1);
      }
      else
      {
        NmrCol = 1;
        NmrRow = 2;
        AddRadio(1, strTrue, 0, 0);
        AddRadio(0, strFalse, 1, 0);
      }
      Complete();
    }
    
    public bool IsTrue
    {
      get
      {
        return isTrue;
      }
      set
      {
        // The early return applies only once IsSet is true. Before that, assigning the current
        // value still writes Ident.
        if (IsSet && isTrue == value)
        {
          return;
        }
        isTrue = value;
        this.Ident = isTrue ? 1 : 0;
      }
    }
    
    public override void OnIdentChanged()
    {
      // Any nonzero Ident counts as true.
      isTrue = 0 != this.Ident;
      base.OnIdentChanged();
      
      EventHandler da = this.IsTrueChanged;
      if (da != null)
      {
        Args sw = new Args(this);
        da(this, sw);
      }
    }
  }
}
