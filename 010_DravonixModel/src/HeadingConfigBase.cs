/*
 * Holds bindable settings for a heading source: heading type and location, an IO device type with
 * serial parameters, host, port and offset text boxes, and flags that show or enable controls. The
 * constructor wires the shut-down, enable and disable commands to overridable hooks and relays
 * change notifications from the three text boxes. Enable and disable toggle whether IO parameters
 * can be edited and swap two visibility values against each other. Setting DeviceType recomputes
 * which parameter group, TCP or COM, is shown. A derived class can hide all of these groups
 * through HideExtendedControls.
 */
using System;
using IXMETRA;
using Dravonix.Work;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace Dravonix.Model
{
  public class HeadingConfigBase : BaseViewModel
  {
    #region Fields
    // Button state control
    private ICommand shutDown;
    private ICommand enable;
    private ICommand disable;

    // Heading data
    private HeadingType headingType = HeadingType.HDT;
    /// <summary>
    /// Not initialized here, so it starts at its enum's default value.
    /// </summary>
    private HeadingSourceLocation headingSource;

    // Device data
    private IOSystemType deviceType = IOSystemType.None;
    private string comPort = "";
    /// <summary>
    /// Serial settings default to 9600 baud, 8 data bits, one stop bit and no parity, and this
    /// class only stores them.
    /// </summary>
    private IOSystemBaudRates baudRate = IOSystemBaudRates.b9600;
    private IOSystemDataBits dataBits = IOSystemDataBits.d8;
    private IOSystemStopBits stopBits = IOSystemStopBits.One;
    private IOSystemParity parity = IOSystemParity.None;

    /// <summary>
    /// The three text boxes are created once here. Replacing one through its setter does not move
    /// the PropertyChanged subscription made in the constructor to the new instance.
    /// </summary>
    private TextBoxModel hostText = new TextBoxModel();
    private TextBoxModel portText = new TextBoxModel();

    private TextBoxModel offsetText = new TextBoxModel();

    private bool enabled = false;

    /// <summary>
    /// Visibility fields not assigned in the constructor start at Visibility.Visible, the enum's
    /// zero value.
    /// </summary>
    private Visibility revertButtonVisibility;
    private Visibility applyButtonVisibility;
    private Visibility revertButtonDisabledVisibility;
    private Visibility applyButtonDisabledVisibility;
    private Visibility tcpParamsVisibility;
    private Visibility comParamsVisibility;
    private Visibility extendedControlsVisibility;
    private Visibility headingTypeControlVisibility;
    #endregion

    #region Constructor
    public HeadingConfigBase()
    {
      this.shutDown = new ActionCommand(IXMETRA.Action.Create(OnShutDown));
      this.enable = new ActionCommand(IXMETRA.Action.Create(OnEnable));
      this.disable = new ActionCommand(IXMETRA.Action.Create(OnDisable));

      // Each inner text box change is passed on under the inner property's name, not as HostText,
      // PortText or OffsetText.
      this.hostText.PropertyChanged += new PropertyChangedEventHandler(hostText_PropertyChanged);
      this.portText.PropertyChanged += new PropertyChangedEventHandler(portText_PropertyChanged);

      this.offsetText.PropertyChanged += new PropertyChangedEventHandler(offsetText_PropertyChanged);

      // Here HideExtendedControls is always false, because a derived constructor runs only after
      // this one. With the default device type None, this call collapses both parameter groups.
      this.UpdateParamVisibility();

      // These are assigned straight to the fields, so no change notification is raised, and both
      // stay Visible until OnEnable or OnDisable runs.
      enabledVisibility = Visibility.Visible;
      disabledVisibility = Visibility.Visible;

      this.extendedControlsVisibility = Visibility.Visible;

      this.headingTypeControlVisibility = Visibility.Hidden;
    }
    #endregion

    #region Change event handlers
    private void portText_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.FireChange(e.PropertyName);
    }

    private void hostText_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.FireChange(e.PropertyName);
    }

    private void offsetText_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.FireChange(e.PropertyName);
    }
    #endregion

    #region Properties
    #region Enable/Disable
    /// <summary>
    /// Empty hook run by the ShutDown command; derived classes supply the behaviour.
    /// </summary>
    protected virtual void OnShutDown() { }

    /// <summary>
    /// Allows IO parameter editing, shows EnabledVisibility and hides DisabledVisibility. An
    /// override that skips the base call leaves these three values untouched.
    /// </summary>
    protected virtual void OnEnable() 
    {
      this.IOParamEditEnabled = true;
      this.EnabledVisibility = Visibility.Visible;
      this.DisabledVisibility = Visibility.Hidden;
    }

    protected virtual void OnDisable()
    {
      this.IOParamEditEnabled = false;
      this.EnabledVisibility = Visibility.Hidden;
      this.DisabledVisibility = Visibility.Visible;
    }

    /// <summary>
    /// Each command setter replaces the command built in the constructor, after which that property
    /// no longer reaches its OnShutDown, OnEnable or OnDisable hook.
    /// </summary>
    public ICommand ShutDown
    {
      get { return shutDown; }
      set { this.UpdateNoCheck(ref this.shutDown, value, "ShutDown"); }
    }

    public ICommand Enable
    {
      get { return enable; }
      set { this.UpdateNoCheck(ref this.enable, value, "Enable"); }
    }

    public ICommand Disable
    {
      get { return disable; }
      set { this.UpdateNoCheck(ref this.disable, value, "Disable"); }
    }

    private Visibility enabledVisibility;
    public Visibility EnabledVisibility
    {
      get { return this.enabledVisibility; }
      set { this.UpdateEnum(ref this.enabledVisibility, value, "EnabledVisibility"); }
    }

    private Visibility disabledVisibility;
    public Visibility DisabledVisibility
    {
      get { return this.disabledVisibility; }
      set { this.UpdateEnum(ref this.disabledVisibility, value, "DisabledVisibility"); }
    }
    #endregion

    #region Heading Data
    public HeadingType HeadingType
    {
      get { return this.headingType; }
      set { this.UpdateEnum(ref this.headingType, value, "HeadingType"); }
    }

    public HeadingSourceLocation HeadingSource
    {
      get { return this.headingSource; }
      set { this.UpdateEnum(ref this.headingSource, value, "HeadingSource"); }
    }
    #endregion

    #region Device Data

    public IOSystemType DeviceType
    {
      get { return this.deviceType; }
      // UpdateParamVisibility runs on every set, even when the value is unchanged, so the shown
      // parameter group follows the current device type.
      set 
      {
        this.UpdateEnum(ref this.deviceType, value, "DeviceType");
        this.UpdateParamVisibility();
      }
    }

    public string COMPort
    {
      get { return this.comPort; }
      set { UpdateString(ref this.comPort, value, "COMPort"); }
    }

    public IOSystemBaudRates BaudRate
    {
      get { return this.baudRate; }
      set { this.UpdateEnum(ref this.baudRate, value, "BaudRate"); }
    }

    public IOSystemDataBits DataBits
    {
      get { return this.dataBits; }
      set { this.UpdateEnum(ref this.dataBits, value, "DataBits"); }
    }

    public IOSystemStopBits StopBits
    {
      get { return this.stopBits; }
      set { this.UpdateEnum(ref this.stopBits, value, "StopBits"); }
    }

    public IOSystemParity Parity
    {
      get { return this.parity; }
      set { this.UpdateEnum(ref this.parity, value, "Parity"); }
    }

    public TextBoxModel HostText
    {
      get { return this.hostText; }
      set { this.UpdateNoCheck(ref this.hostText, value, "HostText"); }
    }

    public TextBoxModel PortText
    {
      get { return this.portText; }
      set { this.UpdateNoCheck(ref this.portText, value, "PortText"); }
    }

    public TextBoxModel OffsetText
    {
      get { return this.offsetText; }
      set { this.UpdateNoCheck(ref this.offsetText, value, "OffsetText"); }
    }

    public Visibility TCPParamsVisibility
    {
      get { return this.tcpParamsVisibility; }
      set { this.UpdateEnum( ref this.tcpParamsVisibility, value, "TCPParamsVisibility"); }
    }

    public Visibility COMParamsVisibility
    {
      get { return this.comParamsVisibility; }
      set { this.UpdateEnum(ref this.comParamsVisibility, value, "COMParamsVisibility"); }
    }

    public Visibility ExtendedControlsVisibility
    {
      get { return this.extendedControlsVisibility; }
      set { this.UpdateEnum(ref this.extendedControlsVisibility, value, "ExtendedControlsVisibility"); }
    }
    #endregion

    #region Heading Data
    /// <summary>
    /// Backed by the field named enabled; OnEnable sets it true and OnDisable sets it false.
    /// </summary>
    public bool IOParamEditEnabled
    {
      get { return this.enabled; }
      set { this.UpdateStruct(ref this.enabled, value, "IOParamEditEnabled"); }
    }
    #endregion

    #region Visibility properties
    public Visibility HeadingTypeControlVisibility
    {
      get { return this.headingTypeControlVisibility; }
      set { this.UpdateEnum( ref this.headingTypeControlVisibility, value, "HeadingTypeControlVisibility"); }
    }

    public Visibility RevertButtonVisibility
    {
      get { return this.revertButtonVisibility; }
      set { this.UpdateEnum( ref this.revertButtonVisibility, value, "RevertButtonVisibility"); }
    }

    public Visibility ApplyButtonVisibility
    {
      get { return this.applyButtonVisibility; }
      set { this.UpdateEnum( ref this.applyButtonVisibility, value, "ApplyButtonVisibility"); }
    }

    public Visibility RevertButtonDisabledVisibility
    {
      get { return this.revertButtonDisabledVisibility; }
      set { this.UpdateEnum(ref this.revertButtonDisabledVisibility, value, "RevertButtonDisabledVisibility"); }
    }

    public Visibility ApplyButtonDisabledVisibility
    {
      get { return this.applyButtonDisabledVisibility; }
      set {this.UpdateEnum(ref this.applyButtonDisabledVisibility, value, "ApplyButtonDisabledVisibility"); }
    }

    /// <summary>
    /// Its setter does not refresh visibility, so a derived class that sets it must call
    /// UpdateParamVisibility afterwards for the change to show.
    /// </summary>
    protected bool HideExtendedControls {get; set;}
    #endregion
    #endregion

    #region Methods
    /// <summary>
    /// When HideExtendedControls is set, the extended controls and both parameter groups collapse
    /// and the device type is ignored. Otherwise the extended controls become visible and the
    /// device type picks the group: ClientSocket shows only the TCP parameters, SerialPort only the
    /// COM parameters, and None shows neither.
    /// </summary>
    protected void UpdateParamVisibility()
    {
      if (HideExtendedControls == true)
      {
        this.ExtendedControlsVisibility = Visibility.Collapsed;
        this.TCPParamsVisibility = Visibility.Collapsed;
        this.COMParamsVisibility = Visibility.Collapsed;

        return;
      }

      this.ExtendedControlsVisibility = Visibility.Visible;

      // A device type not matched by any case leaves both parameter visibilities as they were.
      switch (DeviceType)
      {
        case IOSystemType.None:
          {
            this.TCPParamsVisibility = Visibility.Collapsed;
            this.COMParamsVisibility = Visibility.Collapsed;
            break;
          }

        case IOSystemType.ClientSocket:
          {
            this.TCPParamsVisibility = Visibility.Visible;
            this.COMParamsVisibility = Visibility.Collapsed;
            break;
          }

        case IOSystemType.SerialPort:
          {
            this.TCPParamsVisibility = Visibility.Collapsed;
            this.COMParamsVisibility = Visibility.Visible;
            break;
          }
      }
    }
    #endregion
  }
}
