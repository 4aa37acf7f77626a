/*
 * Exposes a set of bindable key commands: the ten digits, dot, space, tab, backspace, sign
 * reversal and an open/close toggle. It also holds whether input is limited to numbers and whether
 * the keyboard is shown. Every command is built in the constructor with no arguments, so this
 * class attaches no handler to any key. Each command has a public setter, so a derived class or
 * owner can put in a command that does something, passing the property name to UpdateNoCheck. The
 * keyboard starts collapsed and numeric-only.
 */
using IXMETRA;
using Dravonix.Work;
using System.Windows;
using System.Windows.Input;

namespace Dravonix.Model
{
  public class OSKBase : BaseViewModel
  {
    #region Fields
    private ICommand key0;
    private ICommand key1;
    private ICommand key2;
    private ICommand key3;
    private ICommand key4;
    private ICommand key5;
    private ICommand key6;
    private ICommand key7;
    private ICommand key8;
    private ICommand key9;

    private ICommand keyDot;
    private ICommand keySpace;
    private ICommand keyTab;
    private ICommand keyBackspace;
    private ICommand keySignReverse;

    private ICommand openClose;

    /// <summary>
    /// Starts Collapsed, so the keyboard takes no layout space until something sets
    /// KeyboardVisibility.
    /// </summary>
    private Visibility keyboardVisibility = Visibility.Collapsed;
    private bool isNumericOnly = true;
    #endregion

    #region Constructor
    public OSKBase()
    {
      // Constructed with no arguments, so nothing in this class runs when a key command executes.
      // Any behaviour comes from commands assigned through the setters.
      this.key0 = new ActionCommand();
      this.key1 = new ActionCommand();
      this.key2 = new ActionCommand();
      this.key3 = new ActionCommand();
      this.key4 = new ActionCommand();
      this.key5 = new ActionCommand();
      this.key6 = new ActionCommand();
      this.key7 = new ActionCommand();
      this.key8 = new ActionCommand();
      this.key9 = new ActionCommand();

      this.keyDot = new ActionCommand();
      this.keySpace = new ActionCommand();
      this.keyTab = new ActionCommand();
      this.keyBackspace = new ActionCommand();
      this.keySignReverse = new ActionCommand();

      this.openClose = new ActionCommand();
    }
    #endregion

    #region Properties

    #region General Properties

    /// <summary>
    /// A bound flag that starts true; this class never reads it itself.
    /// </summary>
    public bool IsNumericOnly
    {
      get { return this.isNumericOnly; }
      set { this.UpdateStruct(ref this.isNumericOnly, value, "IsNumericOnly"); }
    }

    public Visibility KeyboardVisibility
    {
      get { return this.keyboardVisibility; }
      set { this.UpdateStruct(ref this.keyboardVisibility, value, "KeyboardVisibility"); }
    }

    #endregion General Properties

    #region Event Handlers
    /// <summary>
    /// Each key property returns the command built in the constructor until it is replaced. A
    /// replacement goes through UpdateNoCheck with the property's name.
    /// </summary>
    public ICommand Key0
    {
      get { return this.key0; }
      set { this.UpdateNoCheck(ref this.key0, value, "Key0"); }
    }

    public ICommand Key1
    {
      get { return this.key1; }
      set { this.UpdateNoCheck(ref this.key1, value, "Key1"); }
    }

    public ICommand Key2
    {
      get { return this.key2; }
      set { this.UpdateNoCheck(ref this.key2, value, "Key2"); }
    }

    public ICommand Key3
    {
      get { return this.key3; }
      set { this.UpdateNoCheck(ref this.key3, value, "Key3"); }
    }

    public ICommand Key4
    {
      get { return this.key4; }
      set { this.UpdateNoCheck(ref this.key4, value, "Key4"); }
    }

    public ICommand Key5
    {
      get { return this.key5; }
      set { this.UpdateNoCheck(ref this.key5, value, "Key5"); }
    }

    public ICommand Key6
    {
      get { return this.key6; }
      set { this.UpdateNoCheck(ref this.key6, value, "Key6"); }
    }

    public ICommand Key7
    {
      get { return this.key7; }
      set { this.UpdateNoCheck(ref this.key7, value, "Key7"); }
    }

    public ICommand Key8
    {
      get { return this.key8; }
      set { this.UpdateNoCheck(ref this.key8, value, "Key8"); }
    }

    public ICommand Key9
    {
      get { return this.key9; }
      set { this.UpdateNoCheck(ref this.key9, value, "Key9"); }
    }

    public ICommand KeyDot
    {
      get { return this.keyDot; }
      set { this.UpdateNoCheck( ref this.keyDot, value, "KeyDot"); }
    }

    public ICommand KeySpace
    {
      get { return this.keySpace; }
      set { this.UpdateNoCheck(ref this.keySpace, value, "KeySpace"); }
    }

    public ICommand KeyTab
    {
      get { return this.keyTab; }
      set { this.UpdateNoCheck(ref this.keyTab, value, "KeyTab"); }
    }

    public ICommand KeyBackspace
    {
      get { return this.keyBackspace; }
      set { this.UpdateNoCheck(ref this.keyBackspace, value, "KeyBackspace"); }
    }

    public ICommand KeySignReverse
    {
      get { return this.keySignReverse; }
      set { this.UpdateNoCheck(ref this.keySignReverse, value, "KeySignReverse"); }
    }

    /// <summary>
    /// One command serves both opening and closing. Nothing in this class ties it to
    /// KeyboardVisibility, so any toggling is left to the command assigned here.
    /// </summary>
    public ICommand OpenClose
    {
      get { return this.openClose; }
      set { this.UpdateNoCheck( ref this.openClose, value, "OpenClose"); }
    }
    #endregion
    #endregion

  }
}
