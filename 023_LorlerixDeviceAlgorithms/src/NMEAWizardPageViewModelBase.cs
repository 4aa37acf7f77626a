using System;
using System.ComponentModel;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Base class for all tab page view models, exposing common
    /// functionality like validation and change notification.
    /// </summary>
    public abstract class NMEAWizardPageViewModelBase : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NMEAWizardPageViewModelBase" /> class.
        /// </summary>
        protected NMEAWizardPageViewModelBase(NMEASetup comSetup, string pageIndex)
        {
            // Stored without a null check and kept readonly, so the page stays tied to this setup
            // for its whole life.
            _nmeaSetup = comSetup;
            this.pageIndex = pageIndex;
        }

        #endregion //Constructors

        #region Events

        /// <summary>
        /// If the setup model has been changed
        /// </summary>
        public event EventHandler ModelChanged;
        #endregion //Events

        #region Properties

        /// <summary>
        /// com properties
        /// </summary>
        public NMEASetup NMEASetup
        {
            get { return _nmeaSetup; }
        }

        #region Display properties

        /// <summary>
        /// BaseIndex, if second level page then index would be 3.1.x
        /// </summary>
        public string BaseIndex { get; set; }

        /// <summary>
        /// The display name of the tab page based on the index. Formatted index: <see cref="DisplayName"/>.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // For example, index "3.1" with page name "Baud" gives "3.1: Baud". This class
                // raises no PropertyChanged for DisplayName, so a changed PageDisplayName is not
                // pushed to bindings from here.
                return (pageIndex + ": " + PageDisplayName);
            }
        }

        /// <summary>
        /// Tab Page Index 
        /// </summary>
        private string pageIndex;

        /// <summary>
        /// To checked if the current view is current page
        /// </summary>
        private bool _isCurrentPage = false;

        /// <summary>
        /// To checked if the current view is current page
        /// </summary>
        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set
            {
                // Skipping equal values stops PropertyChanged firing on repeated sets, so bindings
                // and listeners react only to a real switch of the active page.
                if (value == _isCurrentPage)
                    return;

                _isCurrentPage = value;
                OnPropertyChanged("IsCurrentPage");
            }
        }

        /// <summary>
        /// Retrieves the display name for the page. If tooltip is 'dGlo' then it returns 'Std²'
        /// </summary>
        public string DisplayFriendlyName(string s)
        {
            // Only an exact, case-sensitive match is replaced; any other value, including null, is
            // returned unchanged.
            if (s == "dGlo")
            {
                return "Std\u00B2";
            }
            else
                return s;
        }

        /// <summary>
        /// The tab page's display name which is appended with the page index. This property is abstract and
        /// must be overridden in each derived class.
        /// Formatted with index: <see cref="DisplayName"/>.
        /// </summary>
        public abstract string PageDisplayName
        {
            get;
        }
        #endregion

        #endregion //Properties

        #region Internal Data Members

        /// <summary>
        /// if the current view is action label enabled
        /// </summary>
        private bool localActionEnabled;

        /// <summary>
        /// to hold the com model
        /// </summary>
        private readonly NMEASetup _nmeaSetup;
        #endregion //Internal Data Members

        #region INotifyPropertyChanged

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion // INotifyPropertyChanged

        #region Public Methods

        /// <summary>
        /// Get all the com settings under the view to a property
        /// </summary>
        public abstract void GetNMEASettings();

        /// <summary>
        /// validate all the properties inside view
        /// </summary>
        /// <returns></returns>
        public abstract bool SettingsAreValid();

        /// <summary>
        /// to initalse the selected item
        /// </summary>
        public abstract void SetSelectedItem();
        #endregion //Public Methods

        #region Protected Methods

        /// <summary>
        /// to fire the ModelChanged event
        /// </summary>
        protected void FireModelChanged()
        {
            // Raised with EventArgs.Empty, so listeners learn only that the setup changed, not
            // what changed; only derived pages can raise it.
            var handler = this.ModelChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion //Protected Methods
    }
}
