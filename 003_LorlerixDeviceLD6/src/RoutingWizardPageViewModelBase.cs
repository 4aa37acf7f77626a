/*
 * Abstract base for routing wizard pages: each page holds the COMSetup given at construction,
 * raises PropertyChanged for its flag properties and ModelChanged through FireModelChanged, and
 * leaves loading settings, validation, selection and step initialisation to subclasses.
 */
using System;
using System.ComponentModel;
namespace Lorlerix.Device.LD6 {
  public abstract class RoutingWizardPageViewModelBase : INotifyPropertyChanged {
    /// <summary>
    /// Set once in the constructor and only read afterwards, so the reference never changes after
    /// construction.
    /// </summary>
    private readonly COMSetup _comSetup;
    bool _isCurrentPage = false;
    string pageIndex;
    protected RoutingWizardPageViewModelBase( COMSetup comSetup, string pageIndex ) {
      _comSetup = comSetup;
      this.pageIndex = pageIndex;
      LocalActionEnabled = false;
      LocalVetoNext = false;
    }
    public COMSetup COMSetup {
      get { return _comSetup; }
    }
    public String BaseIndex { get; set; }
    public abstract string PageDisplayName { get; }
    /// <summary>
    /// Joins the constructor's pageIndex with the subclass name, so "3.10" and "LAN" give "3.10:
    /// LAN".
    /// </summary>
    public String DisplayName { get { return pageIndex + ": " + PageDisplayName; } }
    private bool localActionEnabled;
    public bool LocalActionEnabled {
      get { return localActionEnabled; }
      set { localActionEnabled = value; OnPropertyChanged( "LocalActionEnabled" ); }
    }
    private bool localVetoNext;
    public bool LocalVetoNext {
      get { return localVetoNext; }
      set { localVetoNext = value; OnPropertyChanged( "LocalVetoNext" ); }
    }
    public abstract void GetCOMSettings();
    public abstract bool SettingsAreValid();
    public abstract void SetSelectedItem();
    public event EventHandler ModelChanged;
    protected void FireModelChanged() {
      // Does nothing when no handler is subscribed.
      if ( ModelChanged != null )
        ModelChanged( this, EventArgs.Empty );
    }
    /// <summary>
    /// Raises PropertyChanged only when the value actually changes, whereas LocalActionEnabled and
    /// LocalVetoNext raise it on every set.
    /// </summary>
    public bool IsCurrentPage { get { return _isCurrentPage; } set { if ( value != _isCurrentPage ) { _isCurrentPage = value; OnPropertyChanged( "IsCurrentPage" ); } } }
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged( string propertyName ) {
      if ( PropertyChanged != null )
        PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
    }
    public abstract void InitialiseStep();
  }
}
