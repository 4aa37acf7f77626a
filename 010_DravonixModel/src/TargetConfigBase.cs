/*
 * Holds bindable edit state for one target: a title and name, range and bearing text boxes, and a
 * latitude and longitude split into degree, minute and second boxes with hemisphere letters.
 * Enable, disable, clear, cancel and apply are kept as ActionCommand so the Set…Allowed methods
 * can set their IsAllowed flag, while they are exposed read-only as ICommand. Each command runs an
 * overridable hook. Enable, disable and set-at-current-location all end by calling OnFocus, and
 * apply raises ConfigApplied. IsEnabled drives a pair of opposite visibility values.
 */
using System;
using IXMETRA;
using System.Windows.Input;
using System.Windows;

namespace Dravonix.Model
{
  public class TargetConfigBase : BaseViewModel
  {
    #region Fields
    // General control data
    private String targetTitle = "";

    private bool editEnabled = true;
    private bool isEditing = false;
    private bool isActive = false;

    /// <summary>
    /// Starts Hidden, and nothing in this class changes it.
    /// </summary>
    private Visibility activeVisibility = Visibility.Hidden;

    private TextBoxModel name = new TextBoxModel();

    // R&B data
    private bool rangeBearingEntryEnabled = true;

    private TextBoxModel range = new TextBoxModel();
    private TextBoxModel bearing = new TextBoxModel();

    // Lat/Long data
    private bool latLongEntryEnabled = true;

    /// <summary>
    /// Whole latitude text, held apart from the degree, minute and second boxes; this class does
    /// not build one from the other.
    /// </summary>
    private string latitude = "";

    private TextBoxModel latDeg = new TextBoxModel();
    private TextBoxModel latMin = new TextBoxModel();
    private TextBoxModel latSec = new TextBoxModel();
    /// <summary>
    /// Defaults to N, and lonChar defaults to E. Both setters pass any string through
    /// UpdateNoCheck.
    /// </summary>
    private string latChar = "N";

    private string longitude = "";

    private TextBoxModel lonDeg = new TextBoxModel();
    private TextBoxModel lonMin = new TextBoxModel();
    private TextBoxModel lonSec = new TextBoxModel();
    private string lonChar = "E";

    // Control data
    private bool isEnabled = false;

    /// <summary>
    /// This starting pair matches isEnabled being false. SetIsEnabled rewrites them only on a real
    /// change, so these values must stay consistent with that flag.
    /// </summary>
    private Visibility enabledVisibility = Visibility.Hidden;
    private Visibility disabledVisibility = Visibility.Visible;

    /// <summary>
    /// Typed as ActionCommand rather than ICommand so the Set…Allowed methods can reach IsAllowed.
    /// </summary>
    private ActionCommand enable;
    private ActionCommand disable;

    /// <summary>
    /// setAtCurrentLocation and focus are plain ICommand with public setters. Assigning either one
    /// replaces the command that calls OnSetAtCurrentLocation or OnFocus.
    /// </summary>
    private ICommand setAtCurrentLocation;

    private ActionCommand clear;
    private ActionCommand cancel;
    private ActionCommand apply;

    private ICommand focus;

    private Visibility clearButtonDisabledVisibility = Visibility.Hidden;
    private Visibility cancelButtonDisabledVisibility = Visibility.Hidden;
    private Visibility applyButtonDisabledVisibility = Visibility.Hidden;
    #endregion

    #region Constructor
    public TargetConfigBase()
    {
      this.enable = new ActionCommand(IXMETRA.Action.Create(OnEnable));
      this.disable = new ActionCommand(IXMETRA.Action.Create(OnDisable));

      this.setAtCurrentLocation = new ActionCommand(IXMETRA.Action.Create(OnSetAtCurrentLocation));

      this.clear = new ActionCommand(IXMETRA.Action.Create(OnClear));
      this.cancel = new ActionCommand(IXMETRA.Action.Create(OnCancel));
      this.apply = new ActionCommand(IXMETRA.Action.Create(OnApply));

      this.focus = new ActionCommand(IXMETRA.Action.Create(OnFocus));
    }
    #endregion

    #region Properties
    #region General Properties

    public string TargetTitle
    {
      get { return this.targetTitle; }
      set { UpdateString(ref this.targetTitle, value, "TargetTitle"); }
    }

    /// <summary>
    /// EditEnabled, IsEditing and IsActive are plain flags here; of these, only IsActive is read,
    /// by SetCurrentCharSelection.
    /// </summary>
    public bool EditEnabled
    {
      get { return this.editEnabled; }
      set { this.UpdateStruct(ref this.editEnabled, value, "EditEnabled"); }
    }

    public bool IsEditing
    {
      get { return this.isEditing; }
      set { this.UpdateStruct(ref this.isEditing, value, "IsEditing"); }
    }

    public bool IsActive
    {
      get { return this.isActive; }
      set { this.UpdateStruct(ref this.isActive, value, "IsActive"); }
    }

    public Visibility ActiveVisibility
    {
      get { return this.activeVisibility; }
      set { this.UpdateEnum(ref this.activeVisibility, value, "ActiveVisibility"); }
    }

    public TextBoxModel Name
    {
      get { return this.name; }
      set { this.UpdateNoCheck(ref this.name, value, "Name"); }
    }

    #endregion

    #region Range and Bearing Properties
    public TextBoxModel Range
    {
      get { return this.range; }
      set { this.UpdateNoCheck(ref this.range, value, "Range"); }
    }

    public TextBoxModel Bearing
    {
      get { return this.bearing; }
      set { this.UpdateNoCheck(ref this.bearing, value, "Bearing"); }
    }
    #endregion

    #region Position Properties

    public bool LatLongEntryEnabled
    {
      get { return this.latLongEntryEnabled; }
      set { this.UpdateStruct(ref this.latLongEntryEnabled, value, "LatLongEntryEnabled"); }
    }

    public string Latitude
    {
      get { return this.latitude; }
      set { UpdateString(ref this.latitude, value, "Latitude"); }
    }

    public TextBoxModel LatDeg
    {
      get { return this.latDeg; }
      set { this.UpdateNoCheck(ref this.latDeg, value, "LatDeg"); }
    }

    public TextBoxModel LatMin
    {
      get { return this.latMin; }
      set { this.UpdateNoCheck(ref this.latMin, value, "LatMin"); }
    }

    public TextBoxModel LatSec
    {
      get { return this.latSec; }
      set { this.UpdateNoCheck(ref this.latSec, value, "LatSec"); }
    }

    public string LatChar
    {
      get { return this.latChar; }
      set { this.UpdateNoCheck(ref this.latChar, value, "LatChar"); }
    }

    public string Longitude
    {
      get { return this.longitude; }
      set { UpdateString(ref this.longitude, value, "Longitude"); }
    }

    public TextBoxModel LonDeg
    {
      get { return this.lonDeg; }
      set { this.UpdateNoCheck(ref this.lonDeg, value, "LonDeg"); }
    }

    public TextBoxModel LonMin
    {
      get { return this.lonMin; }
      set { this.UpdateNoCheck(ref this.lonMin, value, "LonMin"); }
    }

    public TextBoxModel LonSec
    {
      get { return this.lonSec; }
      set { this.UpdateNoCheck(ref this.lonSec, value, "LonSec"); }
    }

    public string LonChar
    {
      get { return this.lonChar; }
      set { this.UpdateNoCheck(ref this.lonChar, value, "LonChar"); }
    }
    #endregion

    #region Event Handlers
    public bool IsEnabled
    {
      get { return this.isEnabled; }
      set { this.SetIsEnabled(value); }
    }

    /// <summary>
    /// Visibilities change only when UpdateStruct returns true. For example, with isEnabled false,
    /// setting true shows EnabledVisibility and hides DisabledVisibility, while setting false again
    /// changes nothing.
    /// </summary>
    private void SetIsEnabled(bool enabled)
    {
      if (this.UpdateStruct(ref this.isEnabled, enabled, "IsEnabled"))
      {
        if (this.IsEnabled)
        {
          EnabledVisibility = Visibility.Visible;
          DisabledVisibility = Visibility.Hidden;
        }
        else
        {
          EnabledVisibility = Visibility.Hidden;
          DisabledVisibility = Visibility.Visible;
        }
      }
    }

    public Visibility EnabledVisibility
    {
      get { return this.enabledVisibility; }
      set { this.UpdateEnum(ref this.enabledVisibility, value, "EnabledVisibility"); }
    }

    public Visibility DisabledVisibility
    {
      get { return this.disabledVisibility; }
      set { this.UpdateEnum(ref this.disabledVisibility, value, "DisabledVisibility"); }
    }

    /// <summary>
    /// No setter, so the enable, disable, clear, cancel and apply commands always stay the
    /// instances built in the constructor.
    /// </summary>
    public ICommand Enable
    {
      get { return this.enable; }
    }

    public ICommand Disable
    {
      get { return this.disable; }
    }

    public ICommand SetAtCurrentLocation
    {
      get { return this.setAtCurrentLocation; }
      set { this.UpdateNoCheck(ref this.setAtCurrentLocation, value, "SetAtCurrentLocation"); }
    }

    public ICommand Clear
    {
      get { return this.clear; }
    }

    public ICommand Cancel
    {
      get { return this.cancel; }
    }

    public ICommand Apply
    {
      get { return this.apply; }
    }

    public ICommand Focus
    {
      get { return this.focus; }
      set { this.UpdateNoCheck(ref this.focus, value, "Focus"); }
    }

    /// <summary>
    /// Starts Hidden, and no method in this class sets it.
    /// </summary>
    public Visibility ClearButtonDisabledVisibility
    {
      get { return this.clearButtonDisabledVisibility; }
      set { this.UpdateEnum(ref this.clearButtonDisabledVisibility, value, "ClearButtonDisabledVisibility"); }
    }

    public Visibility CancelButtonDisabledVisibility
    {
      get { return this.cancelButtonDisabledVisibility; }
      set { this.UpdateEnum( ref this.cancelButtonDisabledVisibility, value, "CancelButtonDisabledVisibility"); }
    }

    public Visibility ApplyButtonDisabledVisibility
    {
      get { return this.applyButtonDisabledVisibility; }
      set { this.UpdateEnum(ref this.applyButtonDisabledVisibility, value, "ApplyButtonDisabledVisibility"); }
    }
    #endregion
    #endregion

    #region Event Handlers
    /// <summary>
    /// Enable, disable and set-at-current-location each end in OnFocus, so an override of OnFocus
    /// runs after each of them unless a subclass overrides these hooks without calling base.
    /// </summary>
    protected virtual void OnEnable() { this.OnFocus(); }

    protected virtual void OnDisable() { this.OnFocus(); }

    protected virtual void OnSetAtCurrentLocation() {this.OnFocus();}
    
    protected virtual void OnClear() { }

    protected virtual void OnCancel() { }

    /// <summary>
    /// Raises ConfigApplied through Utility.FireHandler with this object as sender. An override
    /// that skips the base call stops the event.
    /// </summary>
    protected virtual void OnApply() { Utility.FireHandler(this.ConfigApplied, this); }

    protected virtual void OnFocus() { }
    #endregion

    #region Methods
    /// <summary>
    /// Changes only the name text box's selection, and only while IsActive is true; otherwise the
    /// call does nothing.
    /// </summary>
    public void SetCurrentCharSelection(bool selectCurrentChar)
    {
      if (this.IsActive)
        this.name.UpdateTextSelection(selectCurrentChar);
    }

    /// <summary>
    /// Keeps the command and its disabled-look visibility in step: true hides
    /// ApplyButtonDisabledVisibility and false shows it.
    /// </summary>
    public void SetApplyAllowed(bool isAllowed)
    {
      this.apply.IsAllowed = isAllowed;
      this.ApplyButtonDisabledVisibility = isAllowed ? Visibility.Hidden : Visibility.Visible;
    }
    
    /// <summary>
    /// Same pairing for cancel: false sets CancelButtonDisabledVisibility to Visible and true hides
    /// it.
    /// </summary>
    public void SetCancelAllowed(bool isAllowed)
    {
      this.cancel.IsAllowed = isAllowed;
      this.CancelButtonDisabledVisibility = isAllowed ? Visibility.Hidden : Visibility.Visible;
    }

    /// <summary>
    /// Changes only the command's IsAllowed; unlike apply and cancel, no visibility value is
    /// touched.
    /// </summary>
    public void SetEnableAllowed(bool isAllowed)
    {
      this.enable.IsAllowed = isAllowed;
    }
    #endregion

    #region Events
    /// <summary>
    /// Raised by the base OnApply with this object as sender; nothing else in this class raises it.
    /// </summary>
    public event EventHandler ConfigApplied;
    #endregion
  }
}
